<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Register TagPrefix="Syvivik" Namespace="Syvivik" Assembly="Syvivik.Discussions" %>
<script runat="server">
    // The database and mail settings come from example/start.sh (environment variables, see App_Code/ExampleSettings.cs).
    // PreInit runs before the control's own Init, so every later step already sees them.
    protected void Page_PreInit(object sender, EventArgs e)
    {
        ExampleSettings.Apply(Discussions1);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Syvivik.Discussions - Forum</title>
</head>
<body>
    <form id="form1" runat="server">
        <Syvivik:Discussions ID="Discussions1" runat="server" mlMode="Forum" mlForumLayout="Smart" mlDatabaseEnum="MySQL" />
    </form>
</body>
</html>
