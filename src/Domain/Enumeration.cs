using System;
using System.Linq;
using System.Reflection;

namespace JalriVia.Domain.Core
{
    /// <summary>
    /// Enumeración con Id y Name; cada miembro es un campo estático de T cuyo Name es su nombre.
    /// </summary>
    public abstract class Enumeration<T> where T : Enumeration<T>
    {
        public int Id { get; }
        public string Name { get; }

        protected Enumeration(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public static T From(int id)
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => f.GetValue(null)).OfType<T>()
                .FirstOrDefault(x => x.Id == id)
                ?? throw new ArgumentException($"'{id}' no es un {typeof(T).Name} válido");
        }

        public override string ToString() => Name;
    }
}
