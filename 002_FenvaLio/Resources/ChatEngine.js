// Chat window script (served as ChatEngine.smjs): sends the visitor's lines and fetches the chat
// through processchat.smhtml in a hidden frame, whose page calls the VelroRen_* functions below;
// polls chatstatus.smgif for waiting lines and typing, and ends the chat through endchat.smgif.
var VelroRen_sessionID = "%%sessionID%%";
var VelroRen_siteID = "%%siteID%%";
var VelroRen_chatID = "%%chatID%%";
var VelroRen_serverTime = "%%serverTime%%";
var VelroRen_visitorName = "%%visitorName%%";
// The queue's chat style (CSS) is written into this comment and read back from the function's text.
function VelroRen_Style() {/*%%styleString%%*/}

// The answer images of chatstatus.smgif differ in width: the GifResponses value / 10 pixels.
var VelroRen_PENDING = 2, VelroRen_TYPING = 3;
var VelroRen_busy = false, VelroRen_watchdog = null, VelroRen_ended = false;
var VelroRen_lines = [], VelroRen_lastKey = 0;

function VelroRen_IDs() {
	return "siteID=" + VelroRen_siteID + "&chatID=" + VelroRen_chatID + "&sessionID=" + VelroRen_sessionID;
}

function VelroRen_Typing() {
	var box = document.getElementById("VelroRen_input");
	return box.value.length > 0 && new Date().getTime() - VelroRen_lastKey < 5000 ? "&vTyping=yes" : "";
}

// Loads processchat.smhtml with the lines to send (M0, M1, ...) into the hidden frame; its page
// answers through the callbacks below and ends with VelroRen_ConversationCallBack.
function VelroRen_Process() {
	if (VelroRen_busy || VelroRen_ended)
		return;
	VelroRen_busy = true;
	VelroRen_watchdog = setTimeout(function () { VelroRen_busy = false; }, 20000);
	var url = "processchat.smhtml?" + VelroRen_IDs() + VelroRen_Typing();
	for (var i = 0; i < VelroRen_lines.length; i++)
		url += "&M" + i + "=" + encodeURIComponent(VelroRen_lines[i]);
	VelroRen_lines = [];
	document.getElementById("VelroRen_frame").src = url + "&r=" + new Date().getTime();
}

function VelroRen_Poll() {
	if (VelroRen_ended)
		return;
	var img = new Image();
	img.onload = function () {
		if (img.width === VelroRen_PENDING || VelroRen_lines.length > 0)
			VelroRen_Process();
		else if (img.width === VelroRen_TYPING)
			VelroRen_SetSystemMessage(VelroRen_GetOperatorIsTypingString());
		else
			VelroRen_SetSystemMessage("");
		setTimeout(VelroRen_Poll, 2000);
	};
	img.onerror = function () { setTimeout(VelroRen_Poll, 5000); };
	img.src = "chatstatus.smgif?" + VelroRen_IDs() + VelroRen_Typing() + "&r=" + new Date().getTime();
}

function VelroRen_Send() {
	var box = document.getElementById("VelroRen_input");
	if (VelroRen_ended || box.value.replace(/\s+/g, "") === "")
		return;
	VelroRen_lines.push(box.value);
	box.value = "";
	VelroRen_Process();
}

function VelroRen_End() {
	new Image().src = "endchat.smgif?chatID=" + VelroRen_chatID + "&sessionID=" + VelroRen_sessionID + "&r=" + new Date().getTime();
	VelroRen_EndChat();
	setTimeout(function () { window.close(); }, 500);
}

// Called by the processchat.smhtml page
function VelroRen_SuspendLayout() {
}

function VelroRen_AddMsg(html) {
	var line = document.createElement("div");
	line.innerHTML = html;
	document.getElementById("VelroRen_conversation").appendChild(line);
}

function VelroRen_EndChat() {
	document.getElementById("VelroRen_systemMessage").innerHTML = "The chat has ended.";
	VelroRen_ended = true;
	document.getElementById("VelroRen_input").disabled = true;
	document.getElementById("VelroRen_send").disabled = true;
	document.getElementById("VelroRen_end").value = "Close";
}

function VelroRen_UrlPush(url) {
	if (window.opener && !window.opener.closed)
		window.opener.location.href = url;
	else
		window.open(url);
}

function VelroRen_SetSystemMessage(s) {
	if (!VelroRen_ended)
		document.getElementById("VelroRen_systemMessage").innerHTML = s;
}

function VelroRen_GetOperatorIsTypingString() {
	return "The operator is typing...";
}

function VelroRen_ResumeLayout() {
	var conversation = document.getElementById("VelroRen_conversation");
	conversation.scrollTop = conversation.scrollHeight;
}

function VelroRen_ConversationCallBack() {
	clearTimeout(VelroRen_watchdog);
	VelroRen_busy = false;
	if (VelroRen_lines.length > 0)
		setTimeout(VelroRen_Process, 0);
}

window.addEventListener("load", function () {
	var css = VelroRen_Style.toString();
	css = css.substring(css.indexOf("/*") + 2, css.lastIndexOf("*/"));
	var style = document.createElement("style");
	style.appendChild(document.createTextNode(
		".sender{font-weight:bold}.operatorMsg .sender{color:#036}.visitorMsg .sender{color:#630}" +
		".systemMsg,.privateMsg{color:#666;font-style:italic}\n" + css));
	document.getElementsByTagName("head")[0].appendChild(style);

	var start = document.createElement("div");
	start.className = "systemMsg";
	start.appendChild(document.createTextNode("Welcome " + VelroRen_visitorName + ", chat started " + VelroRen_serverTime + "."));
	document.getElementById("VelroRen_conversation").appendChild(start);

	var box = document.getElementById("VelroRen_input");
	box.onkeydown = function (e) {
		if (e.keyCode === 13 && !e.shiftKey) {
			e.preventDefault();
			VelroRen_Send();
		}
		else
			VelroRen_lastKey = new Date().getTime();
	};
	document.getElementById("VelroRen_send").onclick = VelroRen_Send;
	document.getElementById("VelroRen_end").onclick = function () {
		if (VelroRen_ended)
			window.close();
		else
			VelroRen_End();
	};
	window.addEventListener("pagehide", function () {
		if (!VelroRen_ended)
			new Image().src = "endchat.smgif?chatID=" + VelroRen_chatID + "&sessionID=" + VelroRen_sessionID;
	});

	VelroRen_Process();
	VelroRen_Poll();
	box.focus();
});
