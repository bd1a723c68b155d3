/*
 * Generic singleton base that keeps a list of registered observables; registering the same item
 * twice adds it twice.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObservableManager<S, T> : SingletonInstance<S> where S : MonoBehaviour
{
    protected List<T> m_observables = new List<T>();

    public void Register(T observable)
    {
        m_observables.Add(observable);
    }

    public void Deregister(T observable)
    {
        m_observables.Remove(observable);
    }
}
