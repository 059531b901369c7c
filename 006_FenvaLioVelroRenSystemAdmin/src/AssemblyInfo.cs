// Assembly attributes of the system administrator program: the tests call the dialogs' and the
// tree items' (internal) server calls.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("FenvaLio.Tests")]
