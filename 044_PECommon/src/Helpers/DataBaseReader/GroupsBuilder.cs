/*
 * Loads the norms databases into a GroupsModel. Every folder under the program's Content\DataBase
 * (locked) and under the user database folder is one group: its group.info gives the name and the
 * code (written name first by XdbPublishService; a missing file or blank line leaves the folder
 * name), and each .xdb/.cdb file in it is one book. A group's index database holds the priced rows
 * and the resource catalogues of all its books; the whole index holds them for all groups, each
 * row marked with its group's code and name as BookCode and BookDescription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PECore;
using PEDataBaseModel;
using VelsaVo;

namespace PECommon.Helpers.DataBaseReader
{
    public class GroupsBuilder : IBuilder<GroupsModel, string>
    {
        /// <summary>
        /// The groups read from the user folder by the last build, so RebuildUserGroups can
        /// replace them and keep the locked ones.
        /// </summary>
        private List<GroupModel> _userGroups = new List<GroupModel>();

        public bool CanBuildModel(string source)
        {
            return !string.IsNullOrEmpty(source);
        }

        /// <param name="source">Папката с базите на програмата (Content\DataBase).</param>
        public GroupsModel BuildModel(string source)
        {
            var groups = new GroupsModel();

            foreach (var group in ReadGroups(source))
                groups.GroupsList.Add(group);

            _userGroups = ReadGroups(UserDataBaseDirectory.Path);
            foreach (var group in _userGroups)
                groups.GroupsList.Add(group);

            BuildIndex(groups);
            return groups;
        }

        /// <summary>
        /// Reads the user folder again; the locked groups of the given model are kept as they are.
        /// </summary>
        public GroupsModel RebuildUserGroups(GroupsModel groups)
        {
            var result = new GroupsModel();

            foreach (var group in groups.GroupsList.Where(g => !_userGroups.Contains(g)))
                result.GroupsList.Add(group);

            _userGroups = ReadGroups(UserDataBaseDirectory.Path);
            foreach (var group in _userGroups)
                result.GroupsList.Add(group);

            BuildIndex(result);
            return result;
        }

        private static List<GroupModel> ReadGroups(string root)
        {
            var groups = new List<GroupModel>();
            if (!Directory.Exists(root))
                return groups;

            foreach (string directory in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                string folder = Path.GetFileName(directory);
                string infoFile = Path.Combine(directory, XdbPublishService.GroupInfoFileName);
                string[] lines = File.Exists(infoFile) ? File.ReadAllText(infoFile).Replace("\r", "").Split('\n') : new string[0];

                var group = new GroupModel(GroupInfoLine(lines, GroupFileValue.Code, folder), GroupInfoLine(lines, GroupFileValue.Name, folder));

                foreach (string file in Directory.GetFiles(directory).Where(DataBaseFile.IsDataBase).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    try
                    {
                        group.DataBases.Add(ToDataBase(DataBaseFile.Read(file)));
                    }
                    catch (Exception exception)
                    {
                        // A file that can't be read is left out; the other books still load.
                        ErrorTrace.Report(exception, "Зареждане на база " + file);
                    }
                }

                group.IndexDataBase = GroupIndex(group);
                groups.Add(group);
            }

            return groups;
        }

        /// <summary>
        /// group.info holds the name on its first line and the code on its second.
        /// </summary>
        private static string GroupInfoLine(string[] lines, GroupFileValue value, string folder)
        {
            int line = value == GroupFileValue.Name ? 0 : 1;
            if (lines.Length > line && lines[line].Trim().Length > 0)
                return lines[line].Trim();

            return folder;
        }

        private static DataBaseModel ToDataBase(XdbDocument document)
        {
            XdbPercents percents = document.GetPercents();
            var parameters = new ParametersModel
            {
                WorkParameter = percents.Work / 100,
                MaterialParameter = percents.Materials / 100,
                MechanizationParameter = percents.Mechanization / 100,
                OtherParameter = percents.Services / 100
            };

            var dataBase = new DataBaseModel
            {
                Information = new InfoModel
                {
                    Name = document.Info.GetOrEmpty(XdbSchema.InfoName),
                    Code = document.Info.GetOrEmpty(XdbSchema.InfoCode),
                    Descriotion = document.Info.GetOrEmpty(XdbSchema.InfoDescription),
                    Author = document.Info.GetOrEmpty(XdbSchema.InfoAuthor),
                    Revision = document.Info.GetOrEmpty(XdbSchema.InfoRevision),
                    LongDescription = document.Info.Note ?? string.Empty
                },
                Parameters = parameters
            };

            // The rows come in document order; Path depth puts each under the last branch of the
            // level above.
            var parents = new List<CMPModel>();
            foreach (XdbRow row in document.Cmp.Rows)
            {
                var cmp = new CMPModel
                {
                    RowType = row.IsBranch ? RowType.Clone : RowType.Row,
                    Code = row.Code,
                    Name = row.Name,
                    Dimension = row.Unit,
                    LongDescription = row.Note ?? string.Empty,
                    Parameters = (ParametersModel)parameters.Clone(),
                    Analisys = ToAnalysis(row)
                };

                int depth = Math.Min(row.Depth, parents.Count + 1);
                if (depth == 1)
                    dataBase.CMP.Add(cmp);
                else
                    parents[depth - 2].Rows.Add(cmp);

                parents.RemoveRange(depth - 1, parents.Count - depth + 1);
                parents.Add(cmp);
            }

            foreach (XdbRow row in document.Work.Rows.Where(r => !r.IsBranch))
            {
                // Степен 1, 2 and 3 and above give I, II and III.
                int grade = (int)XdbNumber.ParseOrZero(row.GetOrEmpty(XdbSchema.Grade));
                dataBase.Work.Add(new WorkModel
                {
                    Code = row.Code,
                    Name = row.Name,
                    Lavel = (WorkLavel)(Math.Min(Math.Max(grade, 1), 3) - 1),
                    Rate = row.GetNumber(XdbSchema.Rate)
                });
            }

            // UnitPrice is text in the current culture: IndexViewModel reads it back with double.Parse.
            foreach (XdbRow row in document.Materials.Rows.Where(r => !r.IsBranch))
                dataBase.Materials.Add(new MaterialModel { Code = row.Code, Name = row.Name, Dimension = row.Unit, Dsr = row.GetNumber(XdbSchema.Dsr), UnitPrice = row.GetNumber(XdbSchema.Price).ToString() });

            foreach (XdbRow row in document.Mechanization.Rows.Where(r => !r.IsBranch))
                dataBase.Mechanization.Add(new MechanizationModel { Code = row.Code, Name = row.Name, Dimension = row.Unit, UnitPrice = row.GetNumber(XdbSchema.Price).ToString() });

            foreach (XdbRow row in document.Services.Rows.Where(r => !r.IsBranch))
                dataBase.Others.Add(new OthersModel { Code = row.Code, Name = row.Name, Dimension = row.Unit, UnitPrice = row.GetNumber(XdbSchema.Price).ToString() });

            return dataBase;
        }

        private static AnalisysModel ToAnalysis(XdbRow row)
        {
            var analysis = new AnalisysModel();

            foreach (XdbResourceRecord record in row.GetResources())
            {
                // Records that are not nine fields or carry no known kind count for nothing, as
                // in XdbCalculator.
                if (!record.IsWellFormed || record.Kind == XdbResourceKind.Unknown)
                    continue;

                analysis.Resources.Add(new PEDataBaseModel.ResourceModel
                {
                    Code = record.Code,
                    Name = record.Name,
                    Dimension = record.Unit,
                    Quantity = record.Norm,
                    K = record.Coefficient,
                    UnitPrice = record.Price,
                    Type = record.Kind == XdbResourceKind.Work ? ResourceType.Work
                         : record.Kind == XdbResourceKind.Material ? ResourceType.Material
                         : record.Kind == XdbResourceKind.Mechanization ? ResourceType.Mechanization
                         : ResourceType.Other
                });
            }

            return analysis;
        }

        /// <summary>
        /// The priced rows (not the branches) and the catalogues of all books of the group.
        /// </summary>
        private static DataBaseModel GroupIndex(GroupModel group)
        {
            var index = new DataBaseModel();
            index.Information.Name = group.Name;
            index.Information.Code = group.Code;

            foreach (DataBaseModel dataBase in group.DataBases)
            {
                foreach (CMPModel row in Leaves(dataBase.CMP))
                    index.CMP.Add(row);
                foreach (var item in dataBase.Work)
                    index.Work.Add(item);
                foreach (var item in dataBase.Materials)
                    index.Materials.Add(item);
                foreach (var item in dataBase.Mechanization)
                    index.Mechanization.Add(item);
                foreach (var item in dataBase.Others)
                    index.Others.Add(item);
            }

            return index;
        }

        private static IEnumerable<CMPModel> Leaves(IEnumerable<CMPModel> rows)
        {
            foreach (CMPModel row in rows)
            {
                if (row.RowType == RowType.Row)
                    yield return row;

                foreach (CMPModel child in Leaves(row.Rows))
                    yield return child;
            }
        }

        private static void BuildIndex(GroupsModel groups)
        {
            IndexDataModel index = groups.IndexDataBase;

            foreach (GroupModel group in groups.GroupsList)
            {
                foreach (CMPModel row in group.IndexDataBase.CMP)
                {
                    index.CMP.Add(new IndexedCMPModel
                    {
                        BookCode = group.Code,
                        BookDescription = group.Name,
                        RowType = row.RowType,
                        Code = row.Code,
                        Name = row.Name,
                        Dimension = row.Dimension,
                        Description = row.Description,
                        LongDescription = row.LongDescription,
                        Parameters = row.Parameters,
                        Analisys = row.Analisys
                    });
                }

                foreach (var item in group.IndexDataBase.Work)
                    index.Work.Add(item);
                foreach (var item in group.IndexDataBase.Materials)
                    index.Materials.Add(item);
                foreach (var item in group.IndexDataBase.Mechanization)
                    index.Mechanization.Add(item);
                foreach (var item in group.IndexDataBase.Others)
                    index.Others.Add(item);
            }
        }
    }
}
