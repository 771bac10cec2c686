/*
 * Gathers the tables a script sees where it runs. The request names the section (the module the
 * script runs from) and carries the documents at hand with their selections. Build adds the
 * tables of every document given: the estimate (with its own schedule unless a standalone one is
 * given), a standalone schedule, a database and a quantities document. The section then decides
 * whose selection becomes ИЗБРАНО and whose properties fill ПРОЕКТ; the section's own tables are
 * created even without its document, so scripts see their columns.
 */
using System.Collections.Generic;
using System.IO;
using EldaDor;
using PEModel;
using SysaRio;
using VelsaVo.Editing;

namespace SysaRioTables
{
    /// <summary>Откъде е пуснат скриптът.</summary>
    public enum ScriptSection
    {
        Start,
        /// <summary>Без данни - скриптът сам за себе си.</summary>
        Library,
        Estimate,
        Schedule,
        Quantities,
        Database
    }

    /// <summary>Документите и избраното в тях, от които се правят таблиците за скрипта.</summary>
    public sealed class ScriptTablesRequest
    {
        public ScriptSection Section { get; set; }
        public EstimatingModel Estimate { get; set; }
        public IList<RowBase> SelectedRows { get; set; }
        public SchedulingModel StandaloneSchedule { get; set; }
        public string StandaloneScheduleFilePath { get; set; }
        public IList<ScheduleActivityModel> SelectedActivities { get; set; }
        public XdbEditorDocument Database { get; set; }
        public string DatabaseFilePath { get; set; }
        public IList<XdbEditorRow> SelectedDatabaseRows { get; set; }
        public QuantitiesDocumentModel Quantities { get; set; }
        public string QuantitiesFilePath { get; set; }
        public IList<MarkupModel> SelectedMarkups { get; set; }
    }

    public static class ScriptTablesBuilder
    {
        /// <summary>Името на файла; „[нов файл]“ за незаписан документ.</summary>
        public static string FileName(string path)
        {
            return string.IsNullOrEmpty(path) ? "[нов файл]" : Path.GetFileName(path);
        }

        public static ScriptTableSet Build(ScriptTablesRequest request)
        {
            ScriptTableSet tables = new ScriptTableSet();
            ScriptSection section = request.Section;
            // The estimate's own schedule is the one shown unless a standalone schedule is given.
            SchedulingModel schedule = request.StandaloneSchedule
                ?? (request.Estimate != null ? request.Estimate.Scheduling : null);

            if (request.Estimate != null || section == ScriptSection.Estimate)
                EstimateScriptTables.AddTo(tables, request.Estimate);
            if (schedule != null || section == ScriptSection.Schedule)
                ScheduleScriptTables.AddTo(tables, schedule);
            if (request.Database != null || section == ScriptSection.Database)
                DatabaseScriptTables.AddTo(tables, request.Database);
            if (request.Quantities != null)
                QuantitiesScriptTables.AddTo(tables, request.Quantities);
            else if (section == ScriptSection.Quantities)
                QuantitiesScriptTables.AddEmpty(tables);

            switch (section)
            {
                case ScriptSection.Estimate:
                    EstimateScriptTables.AddSelection(tables, request.Estimate, request.SelectedRows);
                    EstimateScriptTables.SetProject(tables.Project, request.Estimate);
                    break;
                case ScriptSection.Schedule:
                    ScheduleScriptTables.AddSelection(tables, schedule, request.SelectedActivities);
                    ScheduleScriptTables.SetProject(tables.Project,
                        request.StandaloneSchedule != null ? null : request.Estimate, request.StandaloneScheduleFilePath);
                    break;
                case ScriptSection.Database:
                    DatabaseScriptTables.AddSelection(tables, request.Database, request.SelectedDatabaseRows);
                    DatabaseScriptTables.SetProject(tables.Project, request.Database, request.DatabaseFilePath);
                    break;
                case ScriptSection.Quantities:
                    if (request.Quantities != null)
                    {
                        QuantitiesScriptTables.AddSelection(tables, request.Quantities, request.SelectedMarkups);
                        QuantitiesScriptTables.SetProject(tables.Project, request.Quantities, request.QuantitiesFilePath);
                    }
                    else tables.Project.Set("СЕКЦИЯ", "количества");
                    break;
                case ScriptSection.Start:
                    tables.Project.Set("СЕКЦИЯ", "старт");
                    break;
                default:
                    tables.Project.Set("СЕКЦИЯ", "самостоятелен");
                    break;
            }
            return tables;
        }
    }
}
