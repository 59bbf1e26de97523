/*
 * Sorts transferrable categories into six fixed groups by their names. InitGroups builds the group
 * table from an engine and Categories is then set. AssignGroups asks GetGroupType for each
 * category's group and adds the category to that group. Both InitGroups and Categories must be in
 * place before AssignGroups runs, and Reset clears both so the sequence starts over.
 */
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using PCmover;
using PCmover.Infrastructure;

namespace ClientEngineModule.Infrastructure
{
    public class DiskCategoryManager
    {
        #region Category names
        /// <summary>
        /// GetGroupType matches these names exactly and case-sensitively; they are public and
        /// static, so changing one changes matching for every instance.
        /// </summary>
        public static string MyDocumentsCategory = "Personal";
        public static string CommonDocumentsCategory = "Common Documents";
        public static string MyMusicCategory = "My Music";
        public static string CommonMusicCategory = "CommonMusic";
        public static string MyPicturesCategory = "My Pictures";
        public static string CommonPicturesCategory = "CommonPictures";
        public static string MyVideoCategory = "My Video";
        public static string CommonVideoCategory = "CommonVideo";
        #endregion
        public Dictionary<GroupType, GroupInfo> Groups { get; set; }
        public IEnumerable<TransferrableCategoryDefinition> Categories { get; set; }

        /// <summary>
        /// Categories that are placed in the None group
        /// </summary>
        public HashSet<string> NoneCategories { get; } = new HashSet<string>
        {
            "{F42EE2D3-909F-4907-8871-4C22FC0BF756}",
            "{A0C69A99-21C8-4671-8703-7934162FCF1D}",
            "{0DDD015D-B06C-45D5-8C4C-F59713854639}",
            "{35286A68-3C57-41A1-BBB1-0EAE73D76C95}",
            "{7D83EE9B-2244-4E70-B1F5-5393042AF1E4}"
        };
        public void InitGroups(IPCmoverEngine engine)
        {
            // Replaces any existing table, so each group starts empty and every group gets the
            // same engine.
            Groups = new Dictionary<GroupType, GroupInfo>
            {
                [GroupType.Documents] = new GroupInfo("Documents", engine, false),
                [GroupType.Pictures] = new GroupInfo("Pictures", engine, false),
                [GroupType.Music] = new GroupInfo("Music", engine, false),
                [GroupType.Video] = new GroupInfo("Video", engine, false),
                [GroupType.Other] = new GroupInfo("Other", engine, false),
                [GroupType.None] = new GroupInfo("None", engine, false)
            };
        }
        /// <summary>
        /// Moves categories to different groups for data manageability
        /// </summary>
        public void AssignGroups()
        {
            //move categories and read in totals
            foreach (var c in Categories)
            {
                GroupType assignedType = GetGroupType(c);
                // Other categories are added without updating unless their path is a drive root:
                // "C:\" has length 3 and is updated, while "C:\Data" is longer and is not. The
                // cast requires every Other category to be a ContainerInfo.
                bool updateCategory = true;
                // only read in "Other" categories directly in the drive
                if (assignedType == GroupType.Other && ((ContainerInfo)c).FullPath.Length > 3)
                {
                    updateCategory = false;
                }
                // Groups is null until InitGroups runs, so this fails if AssignGroups is called
                // first.
                Groups[assignedType].AddCategory(c, updateCategory);
            }
        }
        public GroupType GetGroupType(CategoryDefinition category)
        {
            string categoryName = category.Name;
            // The None set is checked first, so a name in it wins over every later rule; any name
            // that matches nothing falls through to Other.
            if (NoneCategories.Contains(categoryName)) return GroupType.None;
            if (categoryName == MyDocumentsCategory || categoryName == CommonDocumentsCategory) return GroupType.Documents;
            if (categoryName == MyMusicCategory || categoryName == CommonMusicCategory) return GroupType.Music;
            if (categoryName == MyPicturesCategory || categoryName == CommonPicturesCategory) return GroupType.Pictures;
            if (categoryName == MyVideoCategory || categoryName == CommonVideoCategory) return GroupType.Video;

            return GroupType.Other;
        }
        public void Reset()
        {
            // After this, InitGroups and a new Categories value are needed before AssignGroups can
            // run again.
            Groups = null;
            Categories = null;
        }
    }
}
