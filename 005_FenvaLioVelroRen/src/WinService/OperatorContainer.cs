/*
 * Pairs one Operator, fixed at construction, with a typing flag that starts false and that callers
 * toggle through IsTyping.
 */
namespace FenvaLio.VelroRen.WinService
{
    class OperatorContainer
    {
        private Operator _operator;

        private bool _isTyping;

        internal OperatorContainer(Operator op)
        {
            // No null check is made, so Op returns whatever was passed.
            _operator = op;
            _isTyping = false;
        }

        internal Operator Op
        {
            get
            {
                return _operator;
            }
        }

        internal bool IsTyping
        {
            get
            {
                return _isTyping;
            }
            set
            {
                _isTyping = value;
            }
        }
    }
}
