<%@ Page Language="C#" Inherits="DocumentUltimate.Examples.DefaultPage" %>
<%@ Register TagPrefix="ex" Namespace="GleamTech.Examples" Assembly="GleamTech" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>DocumentUltimate examples</title>
</head>
<body>
    <ex:ExampleExplorerControl ID="exampleExplorer" runat="server" NavigationTitle="DocumentUltimate" VersionTitle="Examples" />
</body>
</html>
