/*
 * Adds a name-uniqueness check for NameModel entities on top of the generic CRUD.
 */
using System.Linq;
using DataGenerator.DataAccess.Models;
using Microsoft.EntityFrameworkCore;

namespace DataGenerator.DataAccess.Common
{
    public abstract class CrudNameDal<T> : CrudDal<T> where T : NameModel
    {
        public bool IsUniqueName(T value)
        {
            using (var ctx = new DbModel())
            {
                // True when no row other than the value's own Id has the same Name, so a saved
                // record can keep its name when edited.
                return ctx.Set<T>().Where(x => x.Id != value.Id && x.Name == value.Name).Count() == 0;
            }
        }
    }
}
