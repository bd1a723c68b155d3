/*
 * Builds a named analytics event as a map from attribute names to convertible values, then hands
 * the whole event to Analytics.Send. Each Add method returns the same instance so calls can be
 * chained, and reusing a name overwrites the earlier value. String values that are null or empty
 * are logged as errors and not stored.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.Core.Extensions;
using MelriLor.Core.Settings;
using MelriLor.Logging.Api;
using UnityEngine;

namespace MelriLor.Analytics
{
    public class AnalyticEvent
    {
        public Dictionary<string, IConvertible> Attributes = new Dictionary<string, IConvertible>();

        public AnalyticEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public AnalyticEvent AddString(string name, string Value)
        {
            if (string.IsNullOrEmpty(Value))
            {
                Log.Error("{0} value was null - Ignoring", name);
                return this;
            }

            Attributes[name] = Value;
            return this;
        }

        public AnalyticEvent AddInt(string name, int Value)
        {
            Attributes[name] = Value;
            return this;
        }

        public AnalyticEvent AddFloat(string name, float Value)
        {
            Attributes[name] = Value;
            return this;
        }

        public AnalyticEvent AddDouble(string name, double Value)
        {
            Attributes[name] = Value;
            return this;
        }


        /// <summary>
        /// The empty-string check applies only when T is string; any other null value is still
        /// stored under the name as default(T) instead of being skipped.
        /// </summary>
        public AnalyticEvent Add<T>(string name, T value) where T : IConvertible
        {
            if (typeof(T) == typeof(string))
            {
                if (value == null || value.ToString() == string.Empty)
                {
                    Log.Error("{0} value was null", name);
                    return this;
                }
            }

            //protect against null that converting types can cause
            if (value == null)
            {
                Attributes[name] = default(T);
                return this;
            }

            Attributes[name] = value;
            return this;
        }

        public void Send()
        {
            Analytics.Send(this);
        }

        public override string ToString()
        {
            // Returns only the name, so logged events show none of their attributes.
            return string.Format("{0}", Name);
        }
    }
}
