using MireLio.Model.Content;
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MireLio.Util.Content { public class ContentImportException : Exception { public ContentImportException(string message, Exception inner = null) : base(message, inner) { } } public class ContentArchiveSummary { public List<string> files { get; set; } = new List<string>(); public int fileCount { get; set; } public long uncompressedBytes { get; set; } } }
