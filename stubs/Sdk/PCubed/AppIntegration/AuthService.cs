// Part of the PCubed backend client stand-in: a platform sign-in service.
using System;
using UnityEngine;

namespace MelriLor.PCubed.AppIntegration
{
    public abstract class AuthService : MonoBehaviour
    {
        public abstract string AuthServiceName { get; }

        public abstract void AuthenticateUser(bool silent, Action<bool, string> onAuthenticated);
    }
}
