/*
 * Loads career-guidance departments and faculties from bundled JSON files the first time each is
 * asked for and keeps them in static fields for later calls; it also lists the institution
 * category keys.
 */
using MireLio.Model.GC;
using System.Collections.Generic;

namespace MireLio.Util
{
    public static class GcContentService
    {
        private static List<Department> cachedDepartments;
        private static List<Faculty> cachedFaculties;

        public static List<Department> allDepartments()
        {
            // A null read is replaced by an empty list, which is cached too, so the file is not
            // read again. Callers get the cached list itself, so changes they make are seen by
            // later callers.
            if (cachedDepartments == null)
                cachedDepartments = BundledJsonReader.read<List<Department>>(Settings.GC_CONTENT_FOLDER, "departments.json") ?? new List<Department>();
            return cachedDepartments;
        }

        public static List<Faculty> allFaculties()
        {
            if (cachedFaculties == null)
                cachedFaculties = BundledJsonReader.read<List<Faculty>>(Settings.GC_CONTENT_FOLDER, "faculties.json") ?? new List<Faculty>();
            return cachedFaculties;
        }

        public static readonly string[] INSTITUTION_CATEGORIES = new string[]
        {
            "university",
            "polytechnic",
            "monotechnic",
            "college-of-education",
            "college-of-health-sciences",
            "innovation-enterprise"
        };
    }
}
