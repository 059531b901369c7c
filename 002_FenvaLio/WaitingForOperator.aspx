<%-- Shown after the pre-chat survey until an operator accepts the chat; WaitingForOperator.js polls and then opens Chat.aspx. --%>
<%@ Page Language="C#" AutoEventWireup="false" Inherits="FenvaLio.WaitingForOperator" %>
<!DOCTYPE html>
<html>
<head>
	<title>Waiting for an operator</title>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
</head>
<body style="font-family: Arial, helvetica, sans-serif; font-size: 9pt;">
	<form id="waitingForm" method="post" runat="server">
		<vr:SecureRequestControl id="SecureRequestControl1" ImageUrl="images/padlock.gif" AlternateText="Secure" runat="server" />
		<p id="VelroRen_waitingMessage">Please wait, an operator will be with you shortly.</p>
	</form>
</body>
</html>
