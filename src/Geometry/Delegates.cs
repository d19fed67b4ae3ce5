/*
 * Generic delegate types for callbacks: functions that return a result, and consumers that return
 * nothing, with one to three arguments, plus a parameterless Continuation.
 */
namespace Geometry
{
    public delegate TResult BinaryFunction<T1, T2, TResult>(T1 arg1, T2 arg2);
    public delegate TResult TernaryFunction<T1, T2, T3, TResult>(T1 arg1, T2 arg2, T3 arg3);

    public delegate void Continuation();
    public delegate void Consumer<T>(T arg);
    public delegate void PairConsumer<T1, T2>(T1 arg1, T2 arg2);
    public delegate void TripleConsumer<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
    public delegate TResult Projection<TArg, TResult>(TArg arg);
}
