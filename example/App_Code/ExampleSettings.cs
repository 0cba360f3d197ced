using System;

/// <summary>
/// The example site's settings: the database and mail server the control talks to.
/// example/start.sh passes them to fastcgi-mono-server4 as environment variables; the defaults match its defaults.
/// </summary>
public static class ExampleSettings
{
    static string Env(string name, string fallback)
    {
        string value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(value) ? fallback : value;
    }

    public static string ConnectionString
    {
        get
        {
            return "Server=127.0.0.1;Port=" + Env("SYVIVIK_DB_PORT", "3307")
                + ";Database=" + Env("SYVIVIK_DB_NAME", "syvivik")
                + ";Uid=" + Env("SYVIVIK_DB_USER", "syvivik")
                + ";Pwd=" + Env("SYVIVIK_DB_PASSWORD", "syvivik")
                + ";SslMode=None;CharSet=utf8mb4;";
        }
    }

    /// <summary>Points the control at the example database and the local mail server.</summary>
    public static void Apply(Syvivik.Discussions discussions)
    {
        discussions.mlDatabaseEnum = Syvivik.Discussions.DatabaseEnum.MySQL;
        discussions.mlConnectionString = ConnectionString;
        discussions.mlEmail.SmtpServer = Env("SYVIVIK_SMTP_HOST", "127.0.0.1");
        discussions.mlEmail.SmtpPort = int.Parse(Env("SYVIVIK_SMTP_PORT", "2525"));
    }
}
