<%@ Page Language="C#" %>
<%@ Register Assembly="Bratavan.AutoAuthCode" Namespace="Bratavan.AutoAuthCode" TagPrefix="bratavan" %>
<form id="form1" runat="server">
    <bratavan:AuthCode ID="Code" runat="server" CodeStringType="UpperLetter, Number" CodeStringLength="40" NextImgText="Another image" />
</form>
