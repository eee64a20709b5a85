/*
 * Records one token reader's position: an index, the reader, its state and a nesting depth.
 */
using SytaRa.License;
namespace GalreTo.Model
{
    internal class TokenEntry
    {
        private int _index;
        private ITokenReader _reader;
        private TokenState _state;
        /// <summary>
        /// Unlike the other fields, _depth is an internal, writable field. Code in the assembly can
        /// change it after construction, while Depth only exposes it read-only.
        /// </summary>
        internal int _depth;

        public TokenEntry(int index, ITokenReader reader, TokenState state, int depth)
        {
            _index = index;
            _reader = reader;
            _state = state;
            _depth = depth;
        }

        public int Index
        {
            get
            {
                return _index;
            }
        }

        public ITokenReader Reader
        {
            get
            {
                return _reader;
            }
        }

        public TokenState State
        {
            get
            {
                return _state;
            }
        }

        public int Depth
        {
            get
            {
                return _depth;
            }
        }
    }
}
