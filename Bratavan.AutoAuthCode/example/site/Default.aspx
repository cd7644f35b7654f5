<%@ Page Language="C#" %>
<%@ Register Assembly="Bratavan.AutoAuthCode" Namespace="Bratavan.AutoAuthCode" TagPrefix="bratavan" %>
<script runat="server">
    protected void Submit_Click(object sender, EventArgs e)
    {
        Result.Text = "IsMatch: " + Code.IsMatch;
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>AuthCode</title></head>
<body>
    <form id="form1" runat="server">
        <bratavan:AuthCode ID="Code" runat="server" />
        <asp:Button ID="Submit" runat="server" Text="Submit" OnClick="Submit_Click" />
        <asp:Label ID="Result" runat="server" />
    </form>
</body>
</html>
