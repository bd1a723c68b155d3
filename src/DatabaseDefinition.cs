/*
 * The base for database entries: every concrete subclass must supply a string ID.
 */
using UnityEngine;
using CSVReading;

[System.Serializable]
public abstract class DatabaseDefinition 
{
	public abstract string ID {
		get;
	}
}
