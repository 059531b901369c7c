<%-- The visitors' site application class: its Application_Start registers the remoting client of RemotedChatInterface. --%>
<%@ Application Inherits="FenvaLio.Global" %>
