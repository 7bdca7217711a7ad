/*
 * Holds name/value attributes where both Add overloads replace an existing entry, found by name or
 * by ID, instead of adding a second one. Lookups return the first exact, case-sensitive match.
 */
using System.Collections.Generic;
using System.Linq;

namespace fennevia.AFM.Shared
{
    public class AFMAttributes : List<AFMAttribute>
    {
        /// <summary>
        /// Removes only the first same-named entry; the new one is appended, so it moves to the end
        /// of the list, and its ID is not set.
        /// </summary>
        public void Add(string name, object value)
        {
            AFMAttribute attribute = GetByName(name);
            
            //If an existing attribute with the same name exists, delete it
            if(attribute != null)
            {
                Remove(attribute);
            }

          Add(new AFMAttribute() { Name = name, Value = value});
        }

        public void Add(int id, string name, object value)
        {
            AFMAttribute attribute = GetByID(id);

            //If an existing attribute with the same ID exists, delete it
            if (attribute != null)
            {
                Remove(attribute);
            }

            Add(new AFMAttribute() { ID = id, Name = name, Value = value });
        }

        public AFMAttribute GetByID(int id)
        {
            return this.Where(attribute => attribute.ID == id).FirstOrDefault();
        }

        public AFMAttribute GetByName(string name)
        {
            return this.Where(attribute => attribute.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Does nothing when the name is absent; unlike Add, it never creates an entry.
        /// </summary>
        public void SetByName(string name, object value)
        {
            AFMAttribute attribute = GetByName(name);

            if (attribute != null)
            {
                attribute.Value = value;
            }
        }

        public T ValueByName<T>(string name)
        {
            AFMAttribute attribute = GetByName(name);

            if (attribute != null)
            {
                // A null value or a value of another type yields default(T) rather than an error;
                // only a missing name throws.
                return (attribute.Value is T) ? (T)attribute.Value : default(T);
            }
            else
            {
                throw new System.ArgumentException(string.Format("The attribute name '{0}' could not be found", name));
            }
        }
    }
}
