<%-- The pre-chat (or leave-a-message) survey; SurveyPage.aspx.cs fills SurveyPanel with the survey's controls. --%>
<%@ Page Language="C#" AutoEventWireup="false" Inherits="FenvaLio.PreChatSurvey" %>
<!DOCTYPE html>
<html>
<head>
	<title>Chat</title>
	<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
</head>
<body style="font-family: Arial, helvetica, sans-serif; font-size: 9pt;">
	<form id="surveyForm" method="post" runat="server">
		<vr:SecureRequestControl id="SecureRequestControl1" ImageUrl="images/padlock.gif" AlternateText="Secure" runat="server" />
		<asp:Panel id="SurveyPanel" runat="server"></asp:Panel>
		<asp:Button id="submitSurvey" Text="Submit" runat="server" />
	</form>
</body>
</html>
