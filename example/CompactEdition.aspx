<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Register TagPrefix="Syvivik" Namespace="Syvivik" Assembly="Syvivik.Discussions" %>
<script runat="server">
    // No database settings: the control uses its built-in Compact Edition database, the default. On the first
    // request it copies its embedded Syvivik.Discussions.sdf to _syvivik/Discussions under the site (the folder is
    // created then; the site must be allowed to write there). Only the mail server is set, as on the other pages.
    protected void Page_PreInit(object sender, EventArgs e)
    {
        string host = Environment.GetEnvironmentVariable("SYVIVIK_SMTP_HOST");
        string port = Environment.GetEnvironmentVariable("SYVIVIK_SMTP_PORT");
        Discussions1.mlEmail.SmtpServer = string.IsNullOrEmpty(host) ? "127.0.0.1" : host;
        Discussions1.mlEmail.SmtpPort = int.Parse(string.IsNullOrEmpty(port) ? "2525" : port);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Syvivik.Discussions - Forum on the built-in Compact Edition database</title>
</head>
<body>
    <form id="form1" runat="server">
        <Syvivik:Discussions ID="Discussions1" runat="server" />
    </form>
</body>
</html>
