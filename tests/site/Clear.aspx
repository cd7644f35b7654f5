<%@ Page Language="C#" %>
<%@ Register Assembly="Bratavan.AutoAuthCode" Namespace="Bratavan.AutoAuthCode" TagPrefix="bratavan" %>
<script runat="server">
    protected override void Render(HtmlTextWriter writer)
    {
        base.Render(writer);
        Code.ClearSession();
    }
</script>
<form id="form1" runat="server">
    <bratavan:AuthCode ID="Code" runat="server" />
</form>
