using System.IO;

/// <summary>
/// Starts the app: bundled data from Assets/, run data in run/, the content server from stubs/server (or
/// STUBS_WEB_ROOT); loads the menu and carries out the commands read from standard input.
/// </summary>
public static class Program
{
    public static int Main()
    {
        string root = FindRoot();
        string webRoot = System.Environment.GetEnvironmentVariable("STUBS_WEB_ROOT");
        Runner.Setup(Path.Combine(root, "Assets"), Path.Combine(root, "run"),
            string.IsNullOrEmpty(webRoot) ? Path.Combine(root, "stubs", "server") : webRoot);
        var runner = new Runner(System.Console.Out);
        runner.LoadMenu();
        string line;
        while ((line = System.Console.ReadLine()) != null && runner.Execute(line)) { }
        return 0;
    }

    /// <summary>The project folder: the nearest one up from here (or from the program) holding Stereoscope.sln.</summary>
    static string FindRoot()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), System.AppContext.BaseDirectory })
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Stereoscope.sln"))) return dir.FullName;
        return Directory.GetCurrentDirectory();
    }
}
