/*
 * An empty ScriptableObject type with no fields or behaviour of its own.
 */
using UnityEngine;

public class DataValues : ScriptableObject {}
