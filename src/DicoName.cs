using UnityEngine;

//Dictionnary DicoName
enum DicoName
{
    /// <summary>
    /// With no access modifier, this top-level enum is internal to its assembly.
    /// </summary>
    Props, 
    Stuff,
    Platform
}
