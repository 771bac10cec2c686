/*
 * Scans every row of the editor document before saving and returns one error per failing check,
 * each tied to its row. A row's code, name and unit must be free of control characters. Each
 * analysis resource must also avoid the analysis separators, and its name must not contain line
 * breaks. An empty list means nothing blocks saving.
 */
using System;
using System.Collections.Generic;

namespace VelsaVo.Editing
{
    /// <summary>Проблем, който пречи на записа.</summary>
    public sealed class XdbIssue
    {
        public XdbIssueSeverity Severity { get; internal set; }
        public string Message { get; internal set; }
        public XdbEditorRow Row { get; internal set; }

        public string RowCode { get { return Row == null ? string.Empty : Row.Code; } }
        /// <summary>
        /// Always the error label, since only errors are ever added.
        /// </summary>
        public string SeverityName { get { return "Грешка"; } }
    }

    public static class XdbCheckService
    {
        /// <summary>Проблемите, които пречат на записа.</summary>
        public static List<XdbIssue> CheckForSaving(XdbEditorDocument document)
        {
            List<XdbIssue> issues = new List<XdbIssue>();
            if (document != null) CollectErrors(document, issues);
            return issues;
        }

        private static void CollectErrors(XdbEditorDocument document, List<XdbIssue> issues)
        {
            foreach (var row in document.AllRows())
            {
                // Row fields may contain tab, CR and LF, because HasInvalidCharacter allows them.
                if (HasInvalidCharacter(row.Code) || HasInvalidCharacter(row.Name) || HasInvalidCharacter(row.Unit))
                    Add(issues, XdbIssueSeverity.Error, row, "Редът съдържа управляващ знак, който не може да се запише във файла.");
                foreach (var resource in row.Resources)
                {
                    if (XdbAnalysisCodec.ContainsSeparator(resource.Code) || XdbAnalysisCodec.ContainsSeparator(resource.Name) || XdbAnalysisCodec.ContainsSeparator(resource.Unit))
                        Add(issues, XdbIssueSeverity.Error, row, string.Format("Ресурсът „{0}“ съдържа знак „^“ или „|“ - те разделят полетата на анализа във файла.", resource.Name));
                    // Unlike row fields, resource names also reject CR and LF. A resource that
                    // fails both checks produces two separate issues on the same row.
                    if (HasInvalidCharacter(resource.Code) || HasInvalidCharacter(resource.Name) || HasInvalidCharacter(resource.Unit) || HasLineBreak(resource.Name))
                        Add(issues, XdbIssueSeverity.Error, row, string.Format("Ресурсът „{0}“ съдържа нов ред или управляващ знак.", resource.Name));
                }
            }
        }

        private static bool HasInvalidCharacter(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            foreach (char ch in text)
                if (ch < ' ' && ch != '\t' && ch != '\n' && ch != '\r')
                    return true;
            return false;
        }

        private static bool HasLineBreak(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            return text.IndexOf('\n') >= 0 || text.IndexOf('\r') >= 0;
        }

        private static void Add(List<XdbIssue> issues, XdbIssueSeverity severity, XdbEditorRow row, string message)
        {
            issues.Add(new XdbIssue
            {
                Severity = severity,
                Message = message,
                Row = row
            });
        }
    }
}
