<%-- The operators' SOAP web service (004), at the name 001's proxy calls; code in bin/FenvaLio.VelroRen.WebServices.dll. --%>
<%@ WebService Language="C#" Class="FenvaLio.VelroRen.WebServices.VelroRenWebService" %>
