/*
 * Marks problem rows by setting their Flag and FlagMessage, without touching the estimate data.
 * Each subclass supplies a name, a description and a default flag, and its Validate calls Flag
 * when its condition holds for a row. The static Flag sets the ranking between flags, so a yellow
 * warning can never hide a red one. The three checks here look at a row's analysis: no resources
 * at all, a resource priced 0, or a resource whose norm is 0.
 */
namespace VelsaVo.Editing
{
    /// <summary>
    /// One validation over the rows of an estimate. A validation flags rows; it never edits
    /// them.
    /// </summary>
    public abstract class XdbValidation
    {
        public abstract string Name { get; }
        public abstract string Description { get; }

        /// <summary>The flag a matching row gets when the validation does not pick one itself.</summary>
        public abstract XdbRowFlag DefaultFlag { get; }

        /// <summary>
        /// Whether the validation is run. On by default.
        /// </summary>
        public bool IsActive { get; set; }

        protected XdbValidation()
        {
            // Set in the base constructor, so every subclass starts active unless it is switched
            // off later.
            IsActive = true;
        }

        /// <summary>Called once before a run over the document - for validations that need summaries.</summary>
        public virtual void Init(XdbEditorDocument document)
        {
        }

        /// <summary>Validates one row; flags it when it matches.</summary>
        public abstract void Validate(XdbEditorRow row);

        /// <summary>Flags the row with the validation's default flag.</summary>
        protected void Flag(XdbEditorRow row, string message)
        {
            Flag(row, DefaultFlag, message);
        }

        /// <summary>
        /// Flags the row; a warning never overwrites a red flag on the same row.
        /// </summary>
        protected static void Flag(XdbEditorRow row, XdbRowFlag flag, string message)
        {
            // Red outranks yellow: a yellow flag is dropped on a red row, while a red flag
            // replaces anything, and a later flag of the same colour replaces the earlier message.
            if (row.Flag == XdbRowFlag.Red && flag == XdbRowFlag.Yellow)
            {
                return;
            }
            row.Flag = flag;
            row.FlagMessage = message;
        }

        /// <summary>
        /// Whether the text holds a control character other than a tab or a line break.
        /// </summary>
        internal static bool HasInvalidCharacter(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char ch in text)
            {
                // Characters below 0x20 are control characters. Tab, line feed and carriage return
                // are let through, so line breaks are reported only by HasLineBreak.
                if (ch < 0x20 && ch != '\t' && ch != '\n' && ch != '\r')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the text holds a line break.
        /// </summary>
        internal static bool HasLineBreak(string text)
        {
            // Either a line feed or a carriage return counts, so both CRLF and LF line ends are
            // found.
            return !string.IsNullOrEmpty(text) && (text.IndexOf('\n') >= 0 || text.IndexOf('\r') >= 0);
        }
    }

    /// <summary>A position with no resources in its analysis.</summary>
    public sealed class XdbEmptyAnalysisValidation : XdbValidation
    {
        public override string Name
        {
            get { return "Празен анализ"; }
        }

        public override string Description
        {
            get { return "Позиции без нито един ресурс в анализа."; }
        }

        public override XdbRowFlag DefaultFlag
        {
            get { return XdbRowFlag.Red; }
        }

        public override void Validate(XdbEditorRow row)
        {
            // Only positions are checked. Branches hold children instead of resources, so an empty
            // branch is never flagged.
            if (!row.IsBranch && row.Resources.Count == 0)
            {
                Flag(row, "Анализът на позицията е празен.");
            }
        }
    }

    /// <summary>
    /// A row whose analysis uses a resource with the price 0.
    /// </summary>
    public sealed class XdbNullResourcePriceValidation : XdbValidation
    {
        public override string Name
        {
            get { return "Нулеви цени на ресурси"; }
        }

        public override string Description
        {
            get { return "Позиции, в чийто анализ има ресурс с цена 0."; }
        }

        public override XdbRowFlag DefaultFlag
        {
            get { return XdbRowFlag.Red; }
        }

        public override void Validate(XdbEditorRow row)
        {
            foreach (XdbEditorResource resource in row.Resources)
            {
                // The first resource priced exactly 0 flags the row and the method returns, so the
                // message names only that resource, and a tiny non-zero price passes.
                if (resource.Price == 0)
                {
                    Flag(row, "Ресурсът „" + resource.Name + "“ е с цена 0.");
                    return;
                }
            }
        }
    }

    /// <summary>
    /// A row whose analysis uses a resource with the norm 0 - the resource does not take
    /// part in the price.
    /// </summary>
    public sealed class XdbNullNormValidation : XdbValidation
    {
        public override string Name
        {
            get { return "Нулеви разходни норми"; }
        }

        public override string Description
        {
            get { return "Позиции, в чийто анализ има ресурс с разходна норма 0 - той не участва в цената."; }
        }

        public override XdbRowFlag DefaultFlag
        {
            get { return XdbRowFlag.Red; }
        }

        public override void Validate(XdbEditorRow row)
        {
            foreach (XdbEditorResource resource in row.Resources)
            {
                // As with prices, the first resource whose norm is exactly 0 flags the row and
                // ends the check, and later zero-norm resources on the same row go unnamed.
                if (resource.Norm == 0)
                {
                    Flag(row, "Ресурсът „" + resource.Name + "“ е с разходна норма 0.");
                    return;
                }
            }
        }
    }
}
