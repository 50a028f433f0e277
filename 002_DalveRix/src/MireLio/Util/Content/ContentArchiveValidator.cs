/*
 * Declares an exception for a lack of disk space and a plain holder for an archive's uncompressed
 * size and course ids.
 */
using DalveRix;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MireLio.Util.Content
{
    public class InsufficientDiskSpaceException : Exception
    {
        public InsufficientDiskSpaceException(string message) : base(message) { }
    }

    // Summary of an inspected content archive.
    public class ArchiveInspection
    {
        public long uncompressedSize { get; set; }
        public List<int> courseIds { get; set; }
    }
}
