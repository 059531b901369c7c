<%-- Shown to remote visitors when a page or handler fails (customErrors defaultRedirect in Web.config). --%>
<%@ Page Language="C#" AutoEventWireup="false" Inherits="FenvaLio.ErrorPage" %>
<!DOCTYPE html>
<html>
<head>
	<title>Chat unavailable</title>
</head>
<body style="font-family: Arial, helvetica, sans-serif; font-size: 9pt;">
	<p>Sorry, the chat service could not handle your request. Please try again later.</p>
</body>
</html>
