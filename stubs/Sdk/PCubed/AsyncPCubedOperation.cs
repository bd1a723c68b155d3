// Part of the PCubed backend client stand-in: a backend call's result. The stand-in makes the call
// when the operation is created, so it is done at once and waiting on it goes straight on.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.PCubed
{
    public class AsyncPCubedOperation<T> : CustomYieldInstruction
    {
        public AsyncPCubedOperation(T data, Error error, IDictionary<string, object> responseData = null)
        {
            Data = data;
            Error = error;
            Request = new DataLoader.Request(responseData, error == Error.None);
        }

        public T Data { get; private set; }

        /// <summary>
        /// The web request the call made, with the backend's answer.
        /// </summary>
        public DataLoader.Request Request { get; private set; }
        public Error Error { get; private set; }
        public bool IsDone { get { return true; } }
        public bool IsSuccessful { get { return Error == Error.None; } }
        public override bool keepWaiting { get { return !IsDone; } }

        public IEnumerator Wait()
        {
            while (!IsDone)
            {
                yield return null;
            }
        }
    }
}
