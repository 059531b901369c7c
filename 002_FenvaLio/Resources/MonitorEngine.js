// Visitor monitor (served as Monitor.smjs): reports the page through commandinit.smgif, polls
// commandmonitor.smgif, and shows an operator's chat invitation that opens the chat window.
(function () {
	var sessionID = "%%sessionID%%";
	var browserID = "%%browserID%%";
	var siteID = "%%siteID%%";
	var queueID = "%%queueID%%";
	var path = "%%path%%";
	var chatWindowOptions = "%%chatWindowOptions%%";
	var inviteTop = %%inviteDivTopOffset%%;
	var inviteLeft = %%inviteDivLeftOffset%%;
	// The answer images differ in width: the MonitorCommand value / 10 pixels.
	var INVITE = 2, STOP = 5;
	var inviteDiv = null;

	function ids() {
		return "siteID=" + siteID + "&sessionID=" + sessionID;
	}

	function enc(s) {
		return encodeURIComponent(s || "");
	}

	function ask(url, onAnswer) {
		var img = new Image();
		img.onload = function () { if (onAnswer) onAnswer(img.width); };
		img.onerror = function () { if (onAnswer) onAnswer(0); };
		img.src = path + url + "&r=" + new Date().getTime();
	}

	function answer(width) {
		if (width === STOP)
			return;
		if (width === INVITE)
			showInvite();
		setTimeout(poll, 5000);
	}

	function poll() {
		ask("commandmonitor.smgif?" + ids(), answer);
	}

	function showInvite() {
		if (inviteDiv || !document.body)
			return;
		inviteDiv = document.createElement("div");
		inviteDiv.id = "VelroRen_invite";
		inviteDiv.style.cssText = "position:absolute;z-index:10000;top:" + (window.pageYOffset + inviteTop) + "px;left:" + inviteLeft +
			"px;padding:10px;background:#fff;border:2px solid #369;font:9pt Arial,sans-serif;";
		inviteDiv.innerHTML = '<img src="' + path + 'opinvitechat.smgif?siteID=' + siteID + '&amp;queueID=' + queueID + '" alt="">' +
			'<p>An operator would like to chat with you.</p>' +
			'<input type="button" id="VelroRen_accept" value="Chat now"> <input type="button" id="VelroRen_decline" value="No, thanks">';
		document.body.appendChild(inviteDiv);
		document.getElementById("VelroRen_accept").onclick = function () { respond("accepted"); };
		document.getElementById("VelroRen_decline").onclick = function () { respond("declined"); };
	}

	function respond(response) {
		inviteDiv.parentNode.removeChild(inviteDiv);
		inviteDiv = null;
		ask("commandmonitor.smgif?" + ids() + "&inviteResponse=" + response, null);
		if (response === "accepted")
			window.open(path + "PreChatSurvey.aspx?siteID=" + siteID + "&queueID=" + queueID, "chatWindow", chatWindowOptions);
	}

	// The server decodes referrer and pageTitle once more, so they are encoded twice.
	ask("commandinit.smgif?" + ids() +
		"&screenRes=" + screen.width + "x" + screen.height +
		"&currentPage=" + enc(location.protocol + "//" + location.host + location.pathname) +
		"&referrer=" + enc(enc(document.referrer)) +
		"&pageTitle=" + enc(enc(document.title)) +
		"&queryString=" + enc(location.search) +
		"&cookies=" + enc(document.cookie), answer);
})();
