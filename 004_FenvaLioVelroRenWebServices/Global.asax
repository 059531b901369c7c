<%-- The web service's application class: its Application_Start registers the remoting client of WebSvcMgr. --%>
<%@ Application Inherits="FenvaLio.VelroRen.WebServices.Global" %>
