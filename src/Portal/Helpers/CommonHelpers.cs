/*
 * Turns model metadata into view text, and runs a query into one page of projected rows with its
 * counts. GridResult writes the total row count onto the passed search object before copying
 * counts back from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Helpers;
using System.Linq.Expressions;
using System.IO;
using System.Web.WebPages;
using System.Net.Http;
namespace Portal.Helpers
{
    public static class CommonHelpers
    {
        /// <summary>
        /// this is going to create the descriptions on the form actions/
        /// </summary>
        public static MvcHtmlString DescriptionFor<TModel, TValue>(this HtmlHelper<TModel> self, Expression<Func<TModel, TValue>> expression)
        {
            var metaData = ModelMetadata.FromLambdaExpression(expression, self.ViewData);
            // Falls back to fixed text when the property's description is null, empty or only
            // whitespace, so the view never renders a blank description.
            string description = String.IsNullOrWhiteSpace(metaData.Description) ? "No description available" : metaData.Description;
            return MvcHtmlString.Create(description);
        }
       

    }

    public class GridResult<TEntity, TResult>
    {
        public long PageIndex { get; set; }
        public long TotalRowCount { get; set; }
        public long TotalPages { get; set; }
        public ICollection<TResult> GridData { get; set; }
        protected GridResult() { }
        public GridResult(IQueryable<TEntity> q, EntitySC sc, Func<TEntity, TResult> selector)
        {
            if (sc.RowsPerPage > 0)
            {
                sc.TotalRowCount = q.Count();
                // Pages are 1-based: PageIndex 3 with 10 rows per page skips 20 rows and takes 10.
                // Because selector is a Func, it runs in memory on the fetched page. A RowsPerPage
                // of zero or less returns every row.
                this.GridData = q.Skip((int)(sc.PageIndex - 1) * sc.RowsPerPage).Take(sc.RowsPerPage).Select(selector).ToList();
            }
            else
            {
                this.GridData = q.Select(selector).ToList();
                sc.TotalRowCount = q.Count();
            }
            this.PageIndex = sc.PageIndex;
            this.TotalPages = sc.TotalPages;
            this.TotalRowCount = sc.TotalRowCount;
        }
    }
}
