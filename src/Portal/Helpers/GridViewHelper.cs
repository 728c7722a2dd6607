/*
 * Renders a data collection as an HTML table through System.Web.Helpers.WebGrid, styled with fixed
 * CSS classes. WebGridFor builds the column list: an optional checkbox column, an optional
 * row-action column and, if asked, columns inferred from the data. It then marks the sorted
 * column's header with an arrow through SortDirection and asks the grid for its HTML.
 * DataTableView adds the outer panel markup, and ControlColumns produces each row's action links
 * from that row's Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.UI;
using System.Web.UI.WebControls;
using Portal.Models;


namespace Portal.Helpers
{
    public static class GridViewHelper
    {
        /// <summary>
        /// Rows must expose an Id member when canCheck or any allow flag is set, because both
        /// generated columns read it for each row. rowsPerPage must not be null, because its Value
        /// is read directly.
        /// </summary>
        public static MvcHtmlString WebGridFor<T>(this HtmlHelper<T> helper, IEnumerable<dynamic> source, List<WebGridColumn> columns = null, int? rowsPerPage = 25, bool canPage = true, bool canSort = true, bool canCheck = false, bool autoBindColumns = false, bool fillEmptyRows = false, bool enableControls = true, string title = "", bool? enableAjaxModal = null, bool subView = false, string subViewAction = "", bool? allowView = null, bool? allowEdit = null, bool? allowDelete = null, string viewAction = "View", string editAction = "Edit", string deleteAction = "Delete", string ExtraAction = "", string ActionName = "",bool CurrentSeason = true)
        {
            // Columns are inferred only when the caller asked for it and passed none. Otherwise a
            // null list stays null and is handed to GetHtml as is, and the null-conditional calls
            // skip the checkbox and controls additions.
            bool bindColumns = autoBindColumns && columns == null;
            if (bindColumns)
                columns = new List<WebGridColumn>();
            // The checkbox column goes after any caller-supplied columns; each box posts the row's
            // Id, attribute-encoded, under the name ids.
            if (canCheck)
                columns?.Add(new WebGridColumn { CanSort = false, Header = "{checkall}", Format = col => new HtmlString($"<input type='checkbox' name='ids' value='{HttpUtility.HtmlAttributeEncode(Convert.ToString(col.Id))}' />") });

            if (source == null)
                return MvcHtmlString.Empty;

            // The ajax update container id equals the id attribute given to the rendered table, so
            // paging and sorting refresh that table element.
            var grid = new WebGrid(source: null, rowsPerPage: rowsPerPage.Value, canPage: canPage, canSort: canSort, ajaxUpdateContainerId: "webGrid");
            grid.Bind(source);

            if (enableControls)
            {
                // A missing permission flag counts as false, and the controls column is added only
                // when at least one flag is true.
                if (allowView == null)
                    allowView = false;
                if (allowEdit == null)
                    allowEdit = false;
                if (allowDelete == null)
                    allowDelete = false;

                if (allowView.Value || allowEdit.Value || allowDelete.Value)
                    columns?.Add(new WebGridColumn { Header = "Controls", Format = q => ControlColumns(helper, q.Id, allowView.Value, allowEdit.Value, allowDelete.Value, enableAjaxModal, viewAction, editAction, deleteAction, ExtraAction, ActionName, subview: subView, subViewAction: subViewAction) });
            }

            if (bindColumns)
            {
                // Inferred data columns are inserted at index 0, so they come before the checkbox
                // and controls columns that were already appended; their names come from the bound
                // source.
                columns.InsertRange(0, grid.ColumnNames.Select(name => new WebGridColumn { ColumnName = name, Header = name }));
            }

            // Each header gets a space plus an arrow if it is the active sort column, or just a
            // trailing space. Columns without a ColumnName, such as the checkbox and controls
            // columns, get no arrow. CanSort is then overwritten on every column, which replaces
            // the checkbox column's false.
            columns?.ForEach(c => c.Header = c.Header + " " + SortDirection(ref grid, c.ColumnName));
            columns?.ForEach(c => c.CanSort = canSort);

            // The pager shows first, previous, next and last links plus numbered links five at a
            // time. DataTableView then wraps the rendered HTML with the optional title.
            return  helper.DataTableView(MvcHtmlString.Create(grid.GetHtml(
                tableStyle: "table table-striped table-bordered table-hover dataTables-example",
                headerStyle: "text-center grid-header",
                footerStyle: "dataTables_paginate paging_simple_numbers custom_paging",
                rowStyle: "regRow",
                alternatingRowStyle: "altRow",
                columns: columns,
                mode: WebGridPagerModes.All, fillEmptyRows: fillEmptyRows,
                firstText: "First", previousText: "Previous", nextText: "Next", lastText: "Last", numericLinksCount: 5, htmlAttributes: new { id = "webGrid" }).ToString()),title);
        }

        /// <summary>
        /// Returns a down arrow when columnName is the grid's current sort column sorted descending
        /// and an up arrow when it is ascending. Any other column, or a null or empty name, gets an
        /// empty string.
        /// </summary>
        private static MvcHtmlString SortDirection(ref WebGrid grid, string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
                return MvcHtmlString.Empty;

            string dir = "";
            if (grid.SortColumn == columnName && grid.SortDirection == System.Web.Helpers.SortDirection.Descending)
                dir = "▼"; // arrow down
            else if (grid.SortColumn == columnName && grid.SortDirection == System.Web.Helpers.SortDirection.Ascending)
                dir = "▲"; // arrow up

            return MvcHtmlString.Create(dir);
        }

        /// <summary>
        /// The title is HTML-encoded and emitted only when non-empty; the grid markup goes in
        /// unencoded because it is already HTML.
        /// </summary>
        private static MvcHtmlString DataTableView(this HtmlHelper helper, MvcHtmlString grid,string title)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(title))
                sb.Append($"<div class='ibox-title'><h5>{HttpUtility.HtmlEncode(title)}</h5></div>");
            sb.Append($"<div class='ibox-content'>{grid}</div>");

            return new MvcHtmlString(sb.ToString());
        }

        /// <summary>
        /// Falls back from the metadata display name to the property name, then to the last
        /// dot-separated part of the field name, so "Customer.Address.City" gives "City". The
        /// chosen text is HTML-encoded.
        /// </summary>
        internal static MvcHtmlString DisplayNameHelper(ModelMetadata metadata, string htmlFieldName)
        {
            string displayName = metadata.DisplayName;
            if (displayName == null)
            {
                string propertyName = metadata.PropertyName;
                if (propertyName == null)
                {
                    displayName = htmlFieldName.Split(new char[] { '.' }).Last<string>();
                }
                else
                {
                    displayName = propertyName;
                }
            }
            return new MvcHtmlString(HttpUtility.HtmlEncode(displayName));
        }

        /// <summary>
        /// Every link carries the row id as a route value. In modal mode each allowed link gets
        /// data-toggle and data-target attributes aimed at #myModal, since MVC turns the
        /// underscores into hyphens, and subview, Action and Name are ignored.
        /// </summary>
        private static HtmlString ControlColumns(this HtmlHelper helper, object id,bool allowView, bool allowEdit, bool allowDelete, bool? enableAjaxModal = null, string viewAction = "View", string editAction = "Edit", string deleteAction = "Delete", string Action = "", string Name = "",bool subview = true,string subViewAction = "")
        {
            if (enableAjaxModal == null)
                enableAjaxModal = false;

            var sb = new StringBuilder();
            if (enableAjaxModal.Value)
            {
                if (allowView)
                    sb.Append(helper.ActionLink("View", viewAction, new { id }, new { id = "viewButton", data_toggle = "modal", data_target = "#myModal", @class = "btn btn-default modalButton", style = "margin-left:3px;" }).ToHtmlString());
                if (allowEdit)
                    sb.Append(helper.ActionLink("Edit", editAction, new { id }, new { id = "editButton", data_toggle = "modal", data_target = "#myModal", @class = "btn btn-warning modalButton", style = "margin-left:3px;" }).ToHtmlString());
                if (allowDelete)
                    sb.Append(helper.ActionLink("Delete", deleteAction, new { id }, new { id = "deleteButton", data_toggle = "modal", data_target = "#myModal", @class = "btn btn-danger modalButton", style = "margin-left:3px;" }).ToHtmlString());
            }
            else
            {
                if (allowView)
                {
                    // Outside modal mode, View goes to subViewAction instead of viewAction when
                    // subview is true.
                    if (!subview)
                        sb.Append(helper.ActionLink("View", viewAction, new { id }, new { @class = "btn btn-default", style = "margin-left:3px;" }).ToHtmlString());
                    else
                        sb.Append(helper.ActionLink("View", subViewAction, new { id }, new { @class = "btn btn-default", style = "margin-left:3px;" }).ToHtmlString());
                }
                    
                if (allowEdit)
                    sb.Append(helper.ActionLink("Edit", editAction, new { id }, new { @class = "btn btn-warning", style = "margin-left:3px;" }).ToHtmlString());
                if (allowDelete)
                    sb.Append(helper.ActionLink("Delete", deleteAction, new { id }, new { @class = "btn btn-danger modalButton", style = "margin-left:3px;" }).ToHtmlString());
                // An extra link, labelled with Name, is added only when Action is non-empty.
                if (!string.IsNullOrEmpty(Action))
                    sb.Append(helper.ActionLink(Name, Action, new { id }, new { id = "shipButton", @class = "btn btn-danger", style = "margin-left:3px;" }).ToHtmlString());
            }

            return new HtmlString(sb.ToString());
        }
    }
}
