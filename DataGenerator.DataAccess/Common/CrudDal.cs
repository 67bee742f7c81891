/*
 * Generic create, read, update and delete for any KeyModel entity. Each method opens and disposes
 * its own DbModel, so returned entities are not tracked by any live context.
 */
using System.Collections.Generic;
using System.Linq;
using DataGenerator.DataAccess.Models;
using Microsoft.EntityFrameworkCore;

namespace DataGenerator.DataAccess.Common
{
    public abstract class CrudDal<T> : BaseDal where T : KeyModel
    {
        public T Get(int id)
        {
            using (var context = new DbModel())
                return context.Set<T>().Find(id);
        }

        public List<T> GetAll()
        {
            using (var context = new DbModel())
            {
                return context.Set<T>().ToList();
            }
        }

        public void Create(T value)
        {
            using (var context = new DbModel())
            {
                context.Set<T>().Add(value);
                context.SaveChanges();
            }
        }

        public void Delete(T value)
        {
            using (var context = new DbModel())
            {
                // Reloads the row by Id inside this context, so the caller's object does not need
                // to be tracked; only its Id is used.
                value = context.Set<T>().Find(value.Id);
                context.Set<T>().Remove(value);
                context.SaveChanges();
            }
        }

        public void Update(T value)
        {
            using (var context = new DbModel())
            {
                // Attaching and then marking the entry Modified makes SaveChanges write every
                // mapped column from the passed object, not just the changed ones.
                context.Set<T>().Attach(value);
                context.Entry<T>(value).State = EntityState.Modified;
                context.SaveChanges();
            }
        }
    }
}
