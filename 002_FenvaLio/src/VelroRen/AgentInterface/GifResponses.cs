// Answers of the chat and waiting pollers (chatstatus.smgif, ischataccepted.smgif); the int value
// names the embedded image "<n>.gif", whose width (n/10 pixels) the page scripts read.
namespace FenvaLio.VelroRen.AgentInterface
{
	public enum GifResponses
	{
		ok = 10,
		chatPending = 20,
		operatorIsTyping = 30,
		operatorAccepted = 40
	}
}
