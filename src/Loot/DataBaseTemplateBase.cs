using UnityEngine;

namespace Loot
{
    //this is for the inspector so you can select a db an manipulate object in it through the inspector.
    public abstract class DataBaseTemplateBase : ScriptableObject
    {
        /// <summary>
        /// Empty by default; subclasses override it to check their own list.
        /// </summary>
        protected virtual void ValidateList()
        {
        }
    }
}
