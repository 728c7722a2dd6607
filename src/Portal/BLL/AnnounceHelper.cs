/*
 * Static data access for announcements and their categories. Category and list reads go through
 * Helper.GetCache under keys built from a module or category id plus uid. Each write then calls a
 * Refresh method with the matching key prefix, so the cached results for that module or category
 * are rebuilt. A uid of -1 means no user filter. Inserts and updates use SqlParameter, while reads
 * and the delete build SQL from integer arguments only.
 */
namespace Portal.BLL
{
    using System.Data;
    using System.Data.SqlClient;
    using Vote;

    public class AnnounceHelper
    {
        /// <summary>
        /// Key prefixes for cached results; a list key looks like
        /// cache_announce_list__catid_5_uid_-1 for category 5 and no user filter.
        /// </summary>
        private static string Cache_Announce_Category = "cache_announce_category_";
        private static string Cache_Announce_List = "cache_announce_list_";
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so requests on different threads cannot
        /// overwrite each other's key or SQL between building and use.
        /// </summary>
        [System.ThreadStatic] private static string cacheKey;
        [System.ThreadStatic] private static string sql;

        public static void AnnounceCategoryInsert(int moduleid, string categoryname, int docorder)
        {
            // The current login name is stored as opusername of the new category.
            string loginName = UserHelper.GetLoginName;
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@moduleid", moduleid), new SqlParameter("@catname", categoryname), new SqlParameter("@orderid", docorder), new SqlParameter("@opusername", loginName) };
            string commandText = " insert into Portal_Announcementscat (moduleid, catname, orderid,opusername) \r\n                        values(@moduleid, @catname, @orderid,@opusername)";
            DBHelper.Instance.ExeNonquery(commandText, commandParameters);
            // Refreshes the cached categories of this module so the new category shows on the next
            // read.
            RefreshAnnounceCat(moduleid);
        }

        public static void DeleteAnnounceByItemId(int catid, int itemId)
        {
            // Both values are integers, so they can be concatenated directly; the category's
            // cached list is refreshed afterwards.
            DBHelper.Instance.ExeNonquery(" delete from portal_announcements where catid=" + catid + " and itemid=" + itemId);
            RefreshAnnounceList(catid);
        }

        public static DataSet GetAnnounceCategory(int moduleid, int uid)
        {
            cacheKey = Cache_Announce_Category + "_moduleid_" + moduleid + "_uid_" + uid;
            // -1 returns every category of the module, while any other uid also filters by uid;
            // the two branches break order ties by id and by catid respectively.
            if (uid == -1)
            {
                sql = " select * from Portal_Announcementscat where moduleid=" + moduleid + " order by orderid asc, id asc   ";
            }
            else
            {
                sql = " select * from Portal_Announcementscat where moduleid=" + moduleid + " and uid=" + uid + " order by orderid asc, catid asc  ";
            }
            // uid is part of the key, so filtered and unfiltered results are cached separately.
            return Helper.GetCache(cacheKey, sql);
        }

        public static DataView GetAnnounceByItemId(int catid, int itemId, int uid)
        {
            string strSql = "";
            if (uid == -1)
            {
                strSql = "select   * from Portal_Announcements where catid=" + catid + "  and itemid=" + itemId + " order by  istop desc, itemid desc";
            }
            else
            {
                strSql = "select  * from Portal_Announcements where catid=" + catid + " and uid=" + uid + " and itemid=" + itemId + " order by istop desc, itemid desc";
            }
            // Reads straight from the database each time, bypassing the cache, and returns the
            // default view of the first table.
            return DBHelper.Instance.ExeDataSet(strSql).Tables[0].DefaultView;
        }

        public static DataSet GetAnnounceListByCatid(int catid, int uid)
        {
            cacheKey = Cache_Announce_List + "_catid_" + catid + "_uid_" + uid;
            if (uid == -1)
            {
                // Rows with a higher istop come first, then higher item ids, so newer items lead
                // within each group.
                sql = "select   itemid, moduleid,uid,createdate,title,intro,releasedepartment,username,istop,tabid from v_Announcements where catid=" + catid + " order by  istop desc, itemid  desc";
            }
            else
            {
                sql = "select   itemid,moduleid,uid,createdate,title,intro,releasedepartment,username,istop,tabid  from v_Announcements where catid=" + catid + " and uid=" + uid + " order by istop desc, itemid desc";
            }
            return Helper.GetCache(cacheKey, sql);
        }

        public static void InsertAnnounce(int moduleid, int uid, string createdate, string title, string intro, string detail, string releasedepartment, string username, string istop, int catid)
        {
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@moduleid", moduleid), new SqlParameter("@uid", uid), new SqlParameter("@createdate", createdate), new SqlParameter("@title", title), new SqlParameter("@intro", intro), new SqlParameter("@detail", detail), new SqlParameter("@releasedepartment", releasedepartment), new SqlParameter("@username", username), new SqlParameter("@istop", istop), new SqlParameter("@catid", catid) };
            string commandText = "\r\ninsert into portal_announcements(moduleid,uid,createdate,title,intro,detail,releasedepartment,username,istop,catid)\r\nvalues(@moduleid,@uid,@createdate,@title,@intro,@detail,@releasedepartment,@username,@istop,@catid)\r\n";
            DBHelper.Instance.ExeNonquery(commandText, commandParameters);
            // Only this category's list cache is refreshed; category caches are untouched.
            RefreshAnnounceList(catid);
        }

        public static void RefreshAnnounceCat()
        {
            // Passes only the bare category prefix to Helper.Refresh, while the overload below
            // adds a module id.
            Helper.Refresh(Cache_Announce_Category);
        }

        public static void RefreshAnnounceCat(int mid)
        {
            // For mid 3 this passes cache_announce_category__moduleid_3, the start of every key
            // GetAnnounceCategory builds for module 3.
            Helper.Refresh(Cache_Announce_Category + "_moduleid_" + mid);
        }

        public static void RefreshAnnounceList()
        {
            Helper.Refresh(Cache_Announce_List + "_catid_");
        }

        public static void RefreshAnnounceList(int catid)
        {
            // For catid 5 this passes cache_announce_list__catid_5, the start of every key
            // GetAnnounceListByCatid builds for that category.
            Helper.Refresh(Cache_Announce_List + "_catid_" + catid);
        }

        public static void UpdateAnnounce(int itemid, int moduleid, int uid, string createdate, string title, string intro, string detail, string releasedepartment, string username, string istop, int catid)
        {
            // The SET list changes moduleid, title, createdate, intro, detail, releasedepartment
            // and istop; catid is not sent and only picks which list cache to refresh.
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@itemid", itemid), new SqlParameter("@moduleid", moduleid), new SqlParameter("@uid", uid), new SqlParameter("@createdate", createdate), new SqlParameter("@title", title), new SqlParameter("@intro", intro), new SqlParameter("@detail", detail), new SqlParameter("@releasedepartment", releasedepartment), new SqlParameter("@username", username), new SqlParameter("@istop", istop) };
            string commandText = "\r\n\r\nupdate portal_announcements set moduleid=@moduleid ,title=@title,createdate=@createdate,\r\nintro=@intro,detail=@detail,releasedepartment=@releasedepartment, istop=@istop where itemid=@itemid";
            DBHelper.Instance.ExeNonquery(commandText, commandParameters);
            RefreshAnnounceList(catid);
        }
    }
}
