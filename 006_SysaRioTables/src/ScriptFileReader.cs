/*
 * Reads files for scripts (ПРОЧЕТИ) and for the script editor's preview. Read turns a file into a
 * record of its tables by its extension: an estimate (.pe7, .pe5, .pe4, .efo), quantities (.peq),
 * a schedule (.pegantt) and a database (.xdb) go through ScriptTablesBuilder as their own section,
 * an .xlsx workbook gives its sheets. The program's own files are never given to scripts: the
 * program's databases (.cdb) and anything in the program folder are refused.
 */
using System;
using System.IO;
using System.Threading;
using EldaDor;
using PECore;
using PEImports;
using PEModel;
using SysaRio;
using VelsaVo.Editing;

namespace SysaRioTables
{
    /// <summary>Файловете за скриптовете: таблиците на сметка, количества, график, база или Excel.</summary>
    public sealed class ScriptFileReader : IScriptFiles
    {
        /// <summary>Дали пътят е в папката на програмата.</summary>
        public static bool InProgramFolder(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;
            try
            {
                string folder = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(folder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void CheckProgramFolder(string path)
        {
            if (InProgramFolder(path))
                throw new ScriptFileException("„" + Path.GetFileName(path) + "“ е в папката на програмата - файловете ѝ (базите, шаблоните, примерите) не се дават на скриптовете");
        }

        /// <summary>Сметка от .pe7, .pe5, .pe4 или .efo, преизчислена.</summary>
        public static EstimatingModel LoadEstimate(string path)
        {
            EstimatingModel model;
            switch (ScriptPaths.Extension(path))
            {
                case ".pe4":
                    PEModel4.EstimatingModel legacy = XMLSerializingService.DeSerializeObject<PEModel4.EstimatingModel>(path);
                    model = legacy == null ? null : PE4Import.GetPE5(legacy);
                    break;
                case ".efo":
                    model = new ImportContext(new PEImport()).Deserialize(File.ReadAllText(path));
                    break;
                default:
                    model = XMLSerializingService.DeSerializeObject<EstimatingModel>(path);
                    break;
            }
            if (model == null)
                throw new ScriptFileException("„" + Path.GetFileName(path) + "“ не може да се прочете като сметка - непълен или повреден файл");
            model.FilePath = path;
            model.DeepUpdate();
            return model;
        }

        /// <summary>Самостоятелен график (.pegantt), преизчислен.</summary>
        public static SchedulingModel LoadSchedule(string path)
        {
            SchedulingModel scheduling = ScheduleDocumentSerializer.Load(path);
            scheduling.DeepUpdate(null);
            return scheduling;
        }

        public ScriptRecord Read(string path, CancellationToken cancellation)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ScriptFileException("не е даден файл");
            if (ScriptPaths.Extension(path) == ScriptPaths.ProgramDatabaseExtension)
                throw new ScriptFileException("базите на програмата (.cdb) не се дават на скриптовете");
            CheckProgramFolder(path);
            if (!File.Exists(path)) throw new ScriptFileException("файлът „" + path + "“ не съществува");
            cancellation.ThrowIfCancellationRequested();

            ScriptTablesRequest request = new ScriptTablesRequest();
            try
            {
                switch (ScriptPaths.KindOf(path))
                {
                    case ScriptFileKind.Estimate:
                        request.Section = ScriptSection.Estimate;
                        request.Estimate = LoadEstimate(path);
                        break;
                    case ScriptFileKind.Quantities:
                        request.Section = ScriptSection.Quantities;
                        request.Quantities = QuantitiesSerializer.Load(path);
                        request.QuantitiesFilePath = path;
                        break;
                    case ScriptFileKind.Schedule:
                        request.Section = ScriptSection.Schedule;
                        request.StandaloneSchedule = LoadSchedule(path);
                        request.StandaloneScheduleFilePath = path;
                        break;
                    case ScriptFileKind.Database:
                        request.Section = ScriptSection.Database;
                        request.Database = XdbEditorDocument.Load(File.ReadAllBytes(path));
                        request.DatabaseFilePath = path;
                        break;
                    case ScriptFileKind.Excel:
                        return ExcelTables.ToRecord(ExcelTables.Read(path));
                    default:
                        throw new ScriptFileException("„" + Path.GetFileName(path) + "“ не се чете - ПРОЧЕТИ чете сметки, количества (.peq), графици (.pegantt), бази (.xdb) и Excel (.xlsx)");
                }
            }
            catch (ScriptFileException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new ScriptFileException("„" + Path.GetFileName(path) + "“ не може да се прочете - " + exception.Message);
            }
            cancellation.ThrowIfCancellationRequested();

            // The tables as a record under their names, with ПРОЕКТ; a file has no selection.
            ScriptTableSet tables = ScriptTablesBuilder.Build(request);
            ScriptRecord record = new ScriptRecord();
            foreach (TableInfo info in TableCatalog.All)
            {
                ScriptList table;
                string reason;
                if (info.Name != TableCatalog.Selected && tables.TryGetTable(info.Name, out table, out reason))
                    record.Set(info.Name, table);
            }
            record.Set(TableCatalog.Project, tables.Project);
            return record;
        }
    }
}
