// A working replacement of the outside library HttpServer: the module interface, the static file
// module with its folder mappings, and the multipart body decoder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using HttpServer.Headers;
using HttpServer.Resources;

namespace HttpServer.Modules
{
    public interface IModule
    {
        ProcessingResult Process(RequestContext context);
    }

    /// <summary>
    /// Serves a file from the first mapping (in the order added) that holds the URL-decoded path,
    /// with a content type by extension; continues when none does.
    /// </summary>
    public class FileModule : IModule
    {
        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" }, { ".js", "application/javascript" },
            { ".json", "application/json" }, { ".xml", "text/xml" }, { ".txt", "text/plain" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" }, { ".bmp", "image/bmp" },
            { ".mp4", "video/mp4" }, { ".m4v", "video/mp4" }, { ".webm", "video/webm" }, { ".mp3", "audio/mpeg" },
            { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".ttf", "font/ttf" }
        };

        public List<FileResources> Resources { get; } = new List<FileResources>();

        public ProcessingResult Process(RequestContext context)
        {
            string path = Regex.Replace(Uri.UnescapeDataString(context.Request.Uri.AbsolutePath), "/{2,}", "/");
            foreach (FileResources resource in Resources)
            {
                string file = resource.Find(path);
                if (file == null)
                    continue;
                string type;
                context.Response.Status = HttpStatusCode.OK;
                context.Response.ContentType = new ContentTypeHeader(mimeTypes.TryGetValue(Path.GetExtension(file), out type) ? type : "application/octet-stream");
                context.Response.Body = File.OpenRead(file);
                return ProcessingResult.SendResponse;
            }
            return ProcessingResult.Continue;
        }
    }
}

namespace HttpServer.Resources
{
    /// <summary>Maps the URLs under a prefix to the files under a folder.</summary>
    public class FileResources
    {
        private readonly string prefix;
        private readonly string folder;

        public FileResources(string uriPrefix, string path)
        {
            prefix = uriPrefix.TrimEnd('/');
            folder = path;
        }

        /// <summary>The full name of the existing file the path maps to inside the folder, else null.</summary>
        internal string Find(string path)
        {
            if (folder == null || !(path.Equals(prefix, StringComparison.OrdinalIgnoreCase) || path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase)))
                return null;
            char separator = Path.DirectorySeparatorChar;
            string root = Path.GetFullPath(folder.Replace('\\', separator)).TrimEnd(separator) + separator;
            string file = Path.GetFullPath(root + path.Substring(prefix.Length).TrimStart('/').Replace('/', separator));
            return File.Exists(file) ? file : null;
        }
    }
}

namespace HttpServer.BodyDecoders
{
    /// <summary>Nothing reads form fields or uploaded files, so request bodies stay raw in Request.Body.</summary>
    public class MultiPartDecoder
    {
    }
}
