// Stand-in for the maker's extraction activity (CEActExtraction): its global locator and database
// collections.
using CECommon.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CEActExtraction.Settings
{
    public static class LocatorsCollection
    {
        public static List<ILocator> AllItems { get; set; } = [];

        public static ILocator GetItem(Guid id) => AllItems.FirstOrDefault(p => p.Id == id);

        public static List<ILocator> DatabaseLocators => AllItems.Where(p => p is IDatabaseLocator).ToList();
    }

    public class DatabaseLocator : IDatabaseLocator
    {
        public Guid Id { get; set; }
        public List<string> Results { get; set; } = [];
    }

    public static class DatabasesCollection
    {
        public static List<Database> AllItems { get; set; } = [];
    }

    public class Database
    {
        public List<string> Records { get; set; }

        public void UnloadDatabase() => Records = null;
    }
}
