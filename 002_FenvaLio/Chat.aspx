<%-- The visitor's chat window; ChatEngine.js sends and fetches the chat lines through the processchat.smhtml frame. --%>
<%@ Page Language="C#" AutoEventWireup="false" Inherits="FenvaLio.VelroRen.Chat" %>
<!DOCTYPE html>
<html>
<head>
	<title id="pageTitle" runat="server">Chat</title>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
</head>
<body style="font-family: Arial, helvetica, sans-serif; font-size: 9pt; margin: 6px;">
	<form id="chatForm" method="post" runat="server" onsubmit="return false;">
		<div>
			<vr:SecureRequestControl id="SecureRequestControl1" ImageUrl="images/padlock.gif" AlternateText="Secure" runat="server" />
			<asp:Label id="queueName" runat="server" Font-Bold="true" /> &ndash; <asp:Label id="operatorName" runat="server" />
		</div>
		<div id="VelroRen_conversation" style="height: 250px; overflow: auto; border: 1px solid #999; padding: 4px; margin: 4px 0;"></div>
		<div id="VelroRen_systemMessage" style="height: 1.2em; color: #666;"></div>
		<textarea id="VelroRen_input" rows="3" style="width: 98%;"></textarea>
		<div>
			<input type="button" id="VelroRen_send" value="Send">
			<input type="button" id="VelroRen_end" value="End chat">
		</div>
		<iframe id="VelroRen_frame" name="VelroRen_frame" src="init.smhtml" style="display: none;"></iframe>
	</form>
</body>
</html>
