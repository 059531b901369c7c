// Waiting page script (served as WaitingForOperator.smjs): polls ischataccepted.smgif until an
// operator accepts the chat, then opens Chat.aspx in this window.
(function () {
	var sessionID = "%%sessionID%%";
	var chatID = "%%chatID%%";
	var siteID = "%%siteID%%";
	// The answer images differ in width: GifResponses.operatorAccepted (40) / 10 pixels.
	var ACCEPTED = 4;

	function poll() {
		var img = new Image();
		img.onload = function () {
			if (img.width === ACCEPTED)
				window.location.href = "Chat.aspx?siteID=" + siteID + "&chatID=" + chatID + "&sessionID=" + sessionID;
			else
				setTimeout(poll, 2000);
		};
		img.onerror = function () { setTimeout(poll, 5000); };
		img.src = "ischataccepted.smgif?chatID=" + chatID + "&sessionID=" + sessionID + "&r=" + new Date().getTime();
	}

	poll();
})();
