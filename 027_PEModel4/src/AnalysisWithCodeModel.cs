/*
 * Pairs a code string with its own copy of an analysis.
 */
using PECore;

#pragma warning disable 1591

namespace PEModel4
{
    public class AnalysisWithCodeModel : ModelBase
    {
        #region members
        private string code;
        private PEModel4.AnalysisModel analysis;
        #endregion


        #region properties
        public string Code
        {
            get { return code; }
            set { SetProperty(ref code, value); }
        }

        public PEModel4.AnalysisModel Analysis
        {
            get { return analysis; }
            set { SetProperty(ref analysis, value); }
        }
        #endregion


        #region methods
        public AnalysisWithCodeModel(PEModel4.AnalysisModel analysisModel, string code)
        {
            // The analysis is cloned on entry, so later edits to the caller's instance do not
            // reach this one; a null analysisModel throws NullReferenceException here.
            Analysis = analysisModel.CloneThis();
            Code = code;
        }

        public override object Clone()
        {
            // Passing Analysis to the constructor clones it again, so the copy owns a separate
            // AnalysisModel.
            return new AnalysisWithCodeModel(Analysis, Code);
        }
        #endregion

    }
}
