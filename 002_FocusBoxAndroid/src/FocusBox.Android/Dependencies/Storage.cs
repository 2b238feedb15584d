/*
 * Exposes BaseStorage unchanged as a concrete, publicly constructible type.
 */
using FocusBox.Dependencies;

namespace FocusBox.Droid.Dependencies
{
    public class Storage : BaseStorage
    {
        /// <summary>
        /// Adds no setup beyond what BaseStorage's constructor does.
        /// </summary>
        public Storage()
        {
        }
    }
}
