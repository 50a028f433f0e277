/*
 * Reads a JSON file under a base folder and deserialises it to T; when the file is absent it
 * returns T's default, such as null.
 */
using Newtonsoft.Json;
using System.IO;

namespace MireLio.Util {
    public static class BundledJsonReader {
        public static T read<T>(string baseFolder, string relativePath) {
            var path = Path.Combine(baseFolder, relativePath);
            if (!File.Exists(path))
                return default(T);
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }
    }
}
