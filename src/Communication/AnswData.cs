/*
 * Carries one answer: a byte buffer, a length passed alongside it, and the command type it belongs
 * to.
 */
using System.Collections.Concurrent;

namespace I3CHub.Communication
{
    class AnswData
    {

        public byte[] answer;
        public int len;
        public byte commandType;

        public AnswData(byte[] _answer, int _len, byte _commandType)
        {
            commandType = _commandType;
            answer = _answer;
            len = _len;
        }

    }
}
