// Survey page script (served as PreChatSurvey.smjs): keeps the chat alive with a heartbeat to
// prechatmonitor.smgif while the visitor fills in the survey (none in preview, where chatID is 0).
(function () {
	var chatID = "%%chatID%%";
	var sessionID = "%%sessionID%%";

	if (chatID === "0")
		return;

	setInterval(function () {
		new Image().src = "prechatmonitor.smgif?chatID=" + chatID + "&sessionID=" + sessionID + "&r=" + new Date().getTime();
	}, 10000);
})();
