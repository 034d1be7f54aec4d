// Stands in for the app's backend file store: uploads are kept in <dataDir>/Uploads and named to the app
// as ASP.NET style paths "~\Uploads\<name>"; they are served at /api/1.7/Uploads/{name}, and the images
// shipped with the server at /api/1.7/Images/{path}.
using Microsoft.AspNetCore.StaticFiles;

namespace Server
{
    public static class Files
    {
        static readonly FileExtensionContentTypeProvider Types = new FileExtensionContentTypeProvider();

        public static async Task<string> Store(State state, IFormFile file, string fileName)
        {
            var dir = Path.Combine(state.DataDir, "Uploads");
            Directory.CreateDirectory(dir);
            var name = Guid.NewGuid().ToString("N") + Path.GetExtension(fileName ?? file.FileName ?? "");
            using (var output = File.Create(Path.Combine(dir, name)))
                await file.CopyToAsync(output);
            return "~\\Uploads\\" + name;
        }

        public static void Map(RouteGroupBuilder api, State state)
        {
            api.MapGet("Uploads/{name}", (string name) =>
                Serve(Path.Combine(state.DataDir, "Uploads"), name));
            api.MapGet("Images/{**path}", (string path) =>
                Serve(Path.Combine(AppContext.BaseDirectory, "Images"), path));
        }

        static IResult Serve(string root, string relative)
        {
            var full = Path.GetFullPath(Path.Combine(root, relative));
            if (!full.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar) || !File.Exists(full))
                return Results.NotFound();
            if (!Types.TryGetContentType(full, out var type))
                type = "application/octet-stream";
            return Results.File(full, type);
        }
    }
}
