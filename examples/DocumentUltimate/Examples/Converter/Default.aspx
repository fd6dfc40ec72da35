<%@ Page Language="C#" Inherits="DocumentUltimate.Examples.ConverterPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Document converter</title>
</head>
<body style="font: 14px sans-serif; margin: 16px">
    <form id="form" runat="server" enctype="multipart/form-data">
        <p>Document: <asp:FileUpload ID="inputFile" runat="server" /></p>
        <p>Convert to: <asp:DropDownList ID="outputFormat" runat="server" /></p>
        <p><asp:Button ID="convert" runat="server" Text="Convert" OnClick="Convert_Click" /></p>
        <asp:Label ID="message" runat="server" />
        <asp:Repeater ID="outputFiles" runat="server">
            <HeaderTemplate><ul></HeaderTemplate>
            <ItemTemplate><li><a class="output" href="<%# HttpUtility.HtmlAttributeEncode((string)Eval("Url")) %>"><%# HttpUtility.HtmlEncode((string)Eval("Name")) %></a></li></ItemTemplate>
            <FooterTemplate></ul></FooterTemplate>
        </asp:Repeater>
    </form>
</body>
</html>
