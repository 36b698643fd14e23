using System;
using System.Collections.Generic;

namespace SharePointActions
{
    /// <summary>
    /// SharePoint's list template names and their template ids.
    /// </summary>
    internal static class ListTemplates
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "GenericList", 100 }, { "DocumentLibrary", 101 }, { "Survey", 102 }, { "Links", 103 },
            { "Announcements", 104 }, { "Contacts", 105 }, { "Events", 106 }, { "Tasks", 107 },
            { "DiscussionBoard", 108 }, { "PictureLibrary", 109 }, { "DataSources", 110 },
            { "XMLForm", 115 }, { "NoCodeWorkflows", 117 }, { "WorkflowProcess", 118 },
            { "WebPageLibrary", 119 }, { "CustomGrid", 120 }, { "GanttTasks", 150 }, { "IssueTracking", 1100 }
        };

        /// <summary>
        /// The template name of a template id (a list's ServerTemplate); an unknown id comes back unchanged.
        /// </summary>
        public static string NameOf(string id)
        {
            foreach (KeyValuePair<string, int> template in Ids)
            {
                if (template.Value.ToString() == id)
                {
                    return template.Key;
                }
            }
            return id;
        }

        /// <summary>
        /// Takes a template name or a numeric id; an unknown name is an error.
        /// </summary>
        public static int Parse(string name)
        {
            int id;
            if (Ids.TryGetValue(name, out id) || int.TryParse(name, out id))
            {
                return id;
            }
            throw new EvdeFenSharePointException(0, "Unknown list template: " + name + ".");
        }
    }
}
