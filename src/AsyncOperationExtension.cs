using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class AsyncOperationExtension
{
    /// <summary>
    /// Lets an AsyncOperation be awaited; the rest of the method runs in the frame where it is done.
    /// </summary>
    public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation operation)
    {
        return new AsyncOperationAwaiter(operation);
    }
}

public struct AsyncOperationAwaiter : INotifyCompletion
{
    private readonly AsyncOperation operation;

    public AsyncOperationAwaiter(AsyncOperation operation)
    {
        this.operation = operation;
    }

    public bool IsCompleted
    {
        get { return operation.isDone; }
    }

    public void OnCompleted(Action continuation)
    {
        operation.completed += done => continuation();
    }

    public AsyncOperation GetResult()
    {
        return operation;
    }
}
