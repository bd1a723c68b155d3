/*
 * Asset holding one language's list of localised string entries.
 */
namespace MelriLor.Localisation.Definitions
{
    using System.Collections.Generic;
    using UnityEngine;

    public class StringTableData : ScriptableObject 
    {    
        public List<StringTableEntry> Strings;	
    }
}
