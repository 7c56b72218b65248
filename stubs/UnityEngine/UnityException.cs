// Stand-in for Unity's UnityEngine.UnityException, thrown by engine calls (e.g. an undefined tag).
using System;

namespace UnityEngine
{
    public partial class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
