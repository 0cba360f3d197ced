<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Register TagPrefix="Syvivik" Namespace="Syvivik" Assembly="Syvivik.Discussions" %>
<script runat="server">
    // Same database and mail server as the forum page (see App_Code/ExampleSettings.cs).
    protected void Page_PreInit(object sender, EventArgs e)
    {
        ExampleSettings.Apply(Comments1);
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Syvivik.Discussions - Comments</title>
</head>
<body>
    <h1>An article</h1>
    <p>This page hosts the control in Comments mode: the comments below belong to this page only.</p>
    <form id="form1" runat="server">
        <Syvivik:Discussions ID="Comments1" runat="server" mlMode="Comments" mlPageIdent="example-article" mlDatabaseEnum="MySQL" />
    </form>
</body>
</html>
