/*
 * Pairs an analysis with a code string. The constructor always stores its own clone of the
 * analysis, so later changes to the passed-in analysis do not reach this object.
 */
using PECore;

namespace PEModel
{
	/// <summary>
	/// Анализ с код обвързващ анализ и код за него.
	/// </summary>
	public class AnalysisWithCodeModel : ModelBase
	{
		#region Fields

		/// <summary>
		/// Уникален код.
		/// </summary>
		private string code;

		/// <summary>
		/// Анализ.
		/// </summary>
		private AnalysisModel analysis;
        #endregion

        #region Properties

        /// <summary>
        /// Уникален код.
        /// </summary>
        public string Code
		{
			get
			{
				return code;
			}
			set
			{
				SetProperty(ref code, value);
			}
		}

        /// <summary>
        /// Анализ.
        /// </summary>
        public AnalysisModel Analysis
		{
			get
			{
				return analysis;
			}
			set
			{
				SetProperty(ref analysis, value);
			}
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Конструктор за анализ с код.
		/// </summary>
		public AnalysisWithCodeModel(AnalysisModel analysisModel, string code)
		{
			// A null analysisModel throws NullReferenceException here.
			Analysis = analysisModel.CloneThis();
			Code = code;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Реализира Clone.
		/// </summary>
		public override object Clone()
		{
			// Passing the current Analysis to the constructor clones it again, so the copy and the
			// original hold separate analyses.
			return new AnalysisWithCodeModel(Analysis, Code);
		}

		#endregion
	}
}
