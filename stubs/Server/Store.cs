/*
 * Stand-in for the program's web server: its store. Everything posted is kept here as JSON, in memory
 * and, when a data file is given, in that file (read at start, written after each change). Lists that
 * nothing in the program posts (announcements, centers, challenge_events, guided_users, gc_departments,
 * gc_offerings, theory_answers) are read from that same file, so they are whatever its owner put there.
 */
using System.Text.Json.Nodes;

namespace StandInServer
{
    public class Store
    {
        private readonly string path;
        private readonly JsonObject root;

        public Store(string path)
        {
            this.path = path;
            root = path != null && File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject : null;
            root ??= new JsonObject();
        }

        public JsonArray list(string name)
        {
            lock (root)
            {
                if (root[name] is not JsonArray a) root[name] = a = new JsonArray();
                return a;
            }
        }

        public JsonObject map(string name)
        {
            lock (root)
            {
                if (root[name] is not JsonObject o) root[name] = o = new JsonObject();
                return o;
            }
        }

        public IEnumerable<JsonObject> items(string name) { lock (root) return list(name).OfType<JsonObject>().ToList(); }

        public JsonObject find(string name, int id) => items(name).FirstOrDefault(o => Api.num(o, "id") == id);

        /// <summary>Gives the item the next id of its list, keeps it and saves.</summary>
        public JsonObject add(string name, JsonObject item)
        {
            lock (root)
            {
                var a = list(name);
                item["id"] = a.OfType<JsonObject>().Select(o => Api.num(o, "id")).DefaultIfEmpty(0).Max() + 1;
                a.Add(item);
                save();
                return item;
            }
        }

        public void remove(string name, JsonObject item) { lock (root) { list(name).Remove(item); save(); } }

        public void save()
        {
            lock (root)
                if (path != null) File.WriteAllText(path, root.ToJsonString());
        }
    }
}
