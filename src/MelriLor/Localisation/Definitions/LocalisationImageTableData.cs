/*
 * Asset holding the list of localised image entries for one language, created from the editor
 * asset menu.
 */
namespace MelriLor.Localisation.Definitions
{
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(fileName = "asd", menuName = "DKC/Database/asd")]
    public class LocalisationImageTableData : ScriptableObject 
    {
        public List<LocalisationImageEntry> Images;        
    }
}
