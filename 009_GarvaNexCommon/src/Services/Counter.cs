/*
 * Hands out increasing numbers that stay distinct across concurrent callers.
 */
namespace GarvaNex.Common.Services
{
    public sealed class Counter
    {
        private int _value;

        public int Add() => Interlocked.Increment(ref _value);
    }
}
