using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNet.Identity;

namespace DAL
{
    public interface IUnitOfWork<T> where T : class
    {
        Repository<T> DoWork { get; }

        IdentityResult SaveResult();
    }

    /// <summary>
    /// One context and the repository of one entity type on it.
    /// </summary>
    public class UnitOfWork<T> : IUnitOfWork<T> where T : class
    {
        private readonly DbContext _context;

        /// <param name="context">the context the work is done on</param>
        /// <param name="user">who does the work (callers pass "")</param>
        public UnitOfWork(DbContext context, string user = "")
        {
            _context = context;
            DoWork = new Repository<T>(context);
        }

        public Repository<T> DoWork { get; private set; }

        /// <summary>
        /// Saves the changes; a failure comes back as the errors of the result.
        /// </summary>
        public IdentityResult SaveResult()
        {
            try
            {
                _context.SaveChanges();
                return IdentityResult.Success;
            }
            catch (DbEntityValidationException ex)
            {
                return IdentityResult.Failed(ex.EntityValidationErrors.SelectMany(e => e.ValidationErrors).Select(e => e.PropertyName + ": " + e.ErrorMessage).ToArray());
            }
            catch (DbUpdateException ex)
            {
                return IdentityResult.Failed((ex.InnerException?.InnerException ?? ex.InnerException ?? ex).Message);
            }
        }
    }

    public class Repository<T> where T : class
    {
        private readonly DbContext _context;
        private readonly DbSet<T> _set;

        public Repository(DbContext context)
        {
            _context = context;
            _set = context.Set<T>();
        }

        /// <summary>
        /// The rows that match (all rows without a condition), read at once.
        /// </summary>
        public IEnumerable<T> List(Expression<Func<T, bool>> filter = null, Expression<Func<T, bool>> expression = null)
        {
            IQueryable<T> q = _set;
            if (filter != null)
                q = q.Where(filter);
            if (expression != null)
                q = q.Where(expression);
            return q.ToList();
        }

        public T Find(params object[] keys)
        {
            return _set.Find(keys);
        }

        public T FirstOrDefault(Expression<Func<T, bool>> expression)
        {
            return _set.FirstOrDefault(expression);
        }

        public bool IsExist(Expression<Func<T, bool>> expression)
        {
            return _set.Any(expression);
        }

        public int Count(Expression<Func<T, bool>> expression)
        {
            return _set.Count(expression);
        }

        public void Add(T entity)
        {
            _set.Add(entity);
        }

        public void Edit(T entity)
        {
            var entry = _context.Entry(entity);
            if (entry.State == EntityState.Detached)
                _set.Attach(entity);
            entry.State = EntityState.Modified;
        }

        public void DeleteRange(IEnumerable<T> entities)
        {
            _set.RemoveRange(entities);
        }
    }
}
