-- The site's database as it stood before SchemaVersions.UpgradeSchema1 (T-SQL).
-- The site runs this file, then UpgradeSchema1 ... UpgradeSchema43, the first time it starts on an empty database.

-- Users, permissions and roles (ApplicationDbContext). Identity's users, roles and user roles live in Users,
-- Permissions and UserPermissions, told apart by Discriminator.
CREATE TABLE [dbo].[Users](
    [Id] [nvarchar](128) NOT NULL,
    [Email] [nvarchar](256) NULL,
    [EmailConfirmed] [bit] NOT NULL DEFAULT 0,
    [PasswordHash] [nvarchar](max) NULL,
    [SecurityStamp] [nvarchar](max) NULL,
    [PhoneNumber] [nvarchar](max) NULL,
    [PhoneNumberConfirmed] [bit] NOT NULL DEFAULT 0,
    [TwoFactorEnabled] [bit] NOT NULL DEFAULT 0,
    [LockoutEndDateUtc] [datetime] NULL,
    [LockoutEnabled] [bit] NOT NULL DEFAULT 0,
    [AccessFailedCount] [int] NOT NULL DEFAULT 0,
    [UserName] [nvarchar](256) NOT NULL,
    [FirstName] [nvarchar](max) NULL,
    [LastName] [nvarchar](max) NULL,
    [IsActive] [bit] NOT NULL DEFAULT 1,
    [ProfilePicture] [nvarchar](max) NULL,
    [Discriminator] [nvarchar](128) NOT NULL,
    CONSTRAINT [PK_dbo.Users] PRIMARY KEY CLUSTERED ([Id] ASC)
);

CREATE TABLE [dbo].[Permissions](
    [Id] [nvarchar](128) NOT NULL,
    [Name] [nvarchar](256) NOT NULL,
    [Description] [nvarchar](max) NULL,
    [PublicName] [nvarchar](max) NULL,
    [GroupName] [nvarchar](max) NULL,
    [Discriminator] [nvarchar](128) NOT NULL,
    CONSTRAINT [PK_dbo.Permissions] PRIMARY KEY CLUSTERED ([Id] ASC)
);

CREATE TABLE [dbo].[UserPermissions](
    [UserId] [nvarchar](128) NOT NULL,
    [RoleId] [nvarchar](128) NOT NULL,
    [PermissionId] [nvarchar](max) NULL,
    [ParentRoleId] [int] NOT NULL DEFAULT 0,
    [Discriminator] [nvarchar](128) NOT NULL,
    [User_Id] [nvarchar](128) NULL,
    [IdentityRole_Id] [nvarchar](128) NULL,
    [IdentityUser_Id] [nvarchar](128) NULL,
    CONSTRAINT [PK_dbo.UserPermissions] PRIMARY KEY CLUSTERED ([UserId] ASC, [RoleId] ASC)
);

CREATE TABLE [dbo].[Roles](
    [Id] [int] IDENTITY(1,1) NOT NULL,
    [Name] [nvarchar](max) NULL,
    [Description] [nvarchar](max) NULL,
    [DefaultPage] [nvarchar](max) NULL,
    CONSTRAINT [PK_dbo.Roles] PRIMARY KEY CLUSTERED ([Id] ASC)
);

CREATE TABLE [dbo].[RolePermissions](
    [RoleId] [int] NOT NULL,
    [PermissionId] [nvarchar](128) NOT NULL,
    CONSTRAINT [PK_dbo.RolePermissions] PRIMARY KEY CLUSTERED ([RoleId] ASC, [PermissionId] ASC)
);

CREATE TABLE [dbo].[UserRoles](
    [UserId] [nvarchar](128) NOT NULL,
    [RoleId] [int] NOT NULL,
    CONSTRAINT [PK_dbo.UserRoles] PRIMARY KEY CLUSTERED ([UserId] ASC, [RoleId] ASC)
);

-- A role's permissions, its users and the permissions it gave them go with it (the model's required relationships).
ALTER TABLE [dbo].[RolePermissions] ADD CONSTRAINT [FK_dbo.RolePermissions_dbo.Roles_RoleId] FOREIGN KEY ([RoleId]) REFERENCES [dbo].[Roles] ([Id]) ON DELETE CASCADE;
ALTER TABLE [dbo].[UserRoles] ADD CONSTRAINT [FK_dbo.UserRoles_dbo.Roles_RoleId] FOREIGN KEY ([RoleId]) REFERENCES [dbo].[Roles] ([Id]) ON DELETE CASCADE;
ALTER TABLE [dbo].[UserPermissions] ADD CONSTRAINT [FK_dbo.UserPermissions_dbo.Roles_ParentRoleId] FOREIGN KEY ([ParentRoleId]) REFERENCES [dbo].[Roles] ([Id]) ON DELETE CASCADE;

-- Meetings, their participants and answers (Entity).
CREATE TABLE [dbo].[Participate](
    [Id] [int] IDENTITY(1,1) NOT NULL,
    [Name] [nvarchar](max) NULL,
    [Email] [nvarchar](max) NULL,
    CONSTRAINT [PK_Participate] PRIMARY KEY CLUSTERED ([Id] ASC)
);

CREATE TABLE [dbo].[Meeting](
    [Id] [int] IDENTITY(1,1) NOT NULL,
    [MeetingID] [nvarchar](max) NULL,
    [Duration] [int] NULL,
    [Subject] [nvarchar](max) NULL,
    [Status] [nvarchar](max) NULL,
    [MailDate] [datetime] NULL,
    [StartDate] [datetime] NULL,
    [EndDate] [datetime] NULL,
    [EnddateUTC] [datetime] NULL,
    [Location] [nvarchar](max) NULL,
    [Organizer] [int] NULL,
    [MeetingOverAllRating] [decimal](9, 2) NULL,
    [MeetingOverAllScore] [decimal](9, 2) NULL,
    [timeZone] [nvarchar](max) NULL,
    [formId] [nvarchar](max) NULL,
    [camaginId] [int] NULL,
    [finalcamaginId] [int] NULL,
    [MessageId] [nvarchar](max) NULL,
    [SurvayLink] [nvarchar](max) NULL,
    [RecurringMeeting] [bit] NULL,
    [RecurringFrequancy] [nvarchar](max) NULL,
    [RecurringInterval] [int] NULL,
    [isFewParticpants] [bit] NULL,
    CONSTRAINT [PK_Meeting] PRIMARY KEY CLUSTERED ([Id] ASC)
);

CREATE TABLE [dbo].[MeetingUsers](
    [Id] [int] IDENTITY(1,1) NOT NULL,
    [MeetingId] [int] NOT NULL,
    [ParticipateId] [int] NULL,
    [IsOrganizer] [bit] NOT NULL DEFAULT 0,
    [VoteResult] [int] NULL,
    [MeetingRating] [int] NULL,
    [MeetingScore] [decimal](9, 2) NULL,
    [SubmitDate] [datetime] NULL,
    [ReminderDate] [datetime] NULL,
    [IsInMeeting] [bit] NULL,
    [EffectiveMeetingAnswer] [nvarchar](max) NULL,
    [MissingMeetingAnswer] [nvarchar](max) NULL,
    [VoteRefId] [nvarchar](max) NULL,
    CONSTRAINT [PK_MeetingUsers] PRIMARY KEY CLUSTERED ([Id] ASC)
);

CREATE TABLE [dbo].[RecurringMeeting](
    [Id] [int] IDENTITY(1,1) NOT NULL,
    [MeetingId] [int] NULL,
    [Frequancy] [nvarchar](max) NULL,
    CONSTRAINT [PK_RecurringMeeting] PRIMARY KEY CLUSTERED ([Id] ASC)
);

CREATE TABLE [dbo].[Settings](
    [Id] [int] IDENTITY(1,1) NOT NULL,
    [Name] [nvarchar](256) NOT NULL,
    [Value] [nvarchar](max) NULL,
    CONSTRAINT [PK_Settings] PRIMARY KEY CLUSTERED ([Id] ASC)
);

CREATE TABLE [dbo].[Logs](
    [Id] [int] IDENTITY(1,1) NOT NULL,
    [LogDate] [datetime] NULL,
    [Text] [nvarchar](max) NULL,
    CONSTRAINT [PK_Logs] PRIMARY KEY CLUSTERED ([Id] ASC)
);

-- The settings the code reads: the survey mailbox and the SMTP server it sends through (the SMTP stand-in of start.sh),
-- the Typeform template of a survey (<TITLE>, <CHOICES>), and the reminder and survey time-outs in minutes.
INSERT INTO [dbo].[Settings] ([Name], [Value]) VALUES
    (N'EMAIL', N'surveys@mailer.example'), (N'EMAIL_PASSWORD', N'surveys'),
    (N'SMTP_HOST', N'127.0.0.1'), (N'SMTP_PORT', N'2525'),
    (N'TYPEFORM_JSON', N'{"title":"<TITLE>","fields":[{"title":"Who made this meeting work?","type":"multiple_choice","properties":{"choices":<CHOICES>}}]}'),
    (N'REMINDER_TIMEOUT', N'60'), (N'SURVEY_TIMEOUT', N'1440');

-- ==========================================================================================================================
-- The intranet portal (the WebForms half, src/WebForms and the first commit's pages): users and roles, tabs, modules and
-- the page tree with its content, forums, news, announcements, jobs, guest messages, photos, application forms and their
-- audit log. Flags the code compares with "1" are int (a bit reads back as True / False).
-- users_users.password is Helper.Encrypt(password): the password's MD5 hash, 32 upper-case hex digits.
-- Rights (PageSecurity): a user's roles are the users_usersinroles rows of their uid (rolename as in users_roles).
--   Role "Administrators": may do everything. Role "PowerUsers" (and the administrators): power users.
--   readroles / writeroles / designroles of portal_tabs and portal_pages: ';'-separated role names that may read (see),
--   write (add and edit content) and design (publish, settings) the tab's / page's content. Design implies write, write
--   implies read. An empty readroles lets everyone read; an empty writeroles / designroles: administrators only.
--   portal_pages.inherit = 1: the page has its tab's three lists instead of its own.
--   portal_forums_small: borderids, ','-separated uids of the board's masters (they may do everything on the board);
--   readroles / writeroles as above, but an empty writeroles lets every signed-in user post; ishidden = 1: the board is
--   listed to power users only.
-- ==========================================================================================================================

CREATE TABLE users_users (
    uid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    username nvarchar(50) NOT NULL,
    password nvarchar(50) NULL,
    displayname nvarchar(50) NULL DEFAULT '',
    sex nvarchar(10) NULL,
    tel nvarchar(50) NULL,
    fax nvarchar(50) NULL,
    email nvarchar(100) NULL,
    department nvarchar(50) NULL,        -- a users_dept.catname
    office nvarchar(50) NULL,
    title nvarchar(50) NULL,
    staffcode nvarchar(50) NULL,
    avtor nvarchar(200) NULL,            -- the avatar's path
    intro nvarchar(max) NULL,
    issec int NOT NULL DEFAULT 0,
    ismgr int NOT NULL DEFAULT 0,
    isstaff int NOT NULL DEFAULT 0,
    forumpostcount int NOT NULL DEFAULT 0,
    forumreplycount int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate(),
    lastlogin datetime NULL
);

CREATE TABLE users_dept (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    catname nvarchar(50) NOT NULL,
    orderid int NOT NULL DEFAULT 0
);

CREATE TABLE users_roles (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    rolename nvarchar(50) NOT NULL
);

CREATE TABLE users_usersinroles (
    uid int NOT NULL,
    rolename nvarchar(50) NOT NULL
);

-- The portal's tabs; each has modules (portal_modules) and a page tree (portal_pages).
CREATE TABLE portal_tabs (
    tabid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    tabname nvarchar(50) NOT NULL,
    orderid int NOT NULL DEFAULT 0,      -- the first tab is the default one
    readroles nvarchar(500) NULL DEFAULT '',
    writeroles nvarchar(500) NULL DEFAULT '',
    designroles nvarchar(500) NULL DEFAULT ''
);

-- A module of a tab: the control ~/modules/<theme>/<sourcefile> (else ~/modules/default/<sourcefile>) in the panel
-- (leftPanel, contentPanel, rightPanel) of portal/default.aspx.
CREATE TABLE portal_modules (
    moduleid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    tabid int NOT NULL,
    modulename nvarchar(100) NULL,
    sourcefile nvarchar(100) NOT NULL,
    panelname nvarchar(50) NOT NULL DEFAULT 'contentPanel',
    orderid int NOT NULL DEFAULT 0,
    width int NOT NULL DEFAULT 0,
    height int NOT NULL DEFAULT 0,
    cssclass nvarchar(100) NULL DEFAULT '',
    showhand int NOT NULL DEFAULT 0,
    css nvarchar(max) NULL DEFAULT ''
);

-- The page tree of a tab. types: pages (HTML blocks), pagedoc (documents), pageform (forms), pagephoto, pagevote.
-- path: the ids from the root down to the page itself, between dots (.1.5.). needaudit = 1: the page's items need
-- audit; ispublic = 1: they are shown to everyone (else to their owner and auditors).
CREATE TABLE portal_pages (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    tabid int NOT NULL,
    parentid int NOT NULL DEFAULT 0,
    pagename nvarchar(100) NOT NULL,
    types nvarchar(20) NOT NULL DEFAULT 'pages',
    path nvarchar(500) NOT NULL DEFAULT '',
    orderid int NOT NULL DEFAULT 0,
    needaudit int NOT NULL DEFAULT 0,
    ispublic int NOT NULL DEFAULT 1,
    inherit int NOT NULL DEFAULT 1,
    readroles nvarchar(500) NULL DEFAULT '',
    writeroles nvarchar(500) NULL DEFAULT '',
    designroles nvarchar(500) NULL DEFAULT ''
);

CREATE TABLE portal_pagescontents (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    moduleid int NOT NULL,
    treeid int NOT NULL,
    title nvarchar(200) NULL,
    contents nvarchar(max) NULL,
    isshowtitle int NOT NULL DEFAULT 1,
    orderid int NOT NULL DEFAULT 0,
    isdeleted int NOT NULL DEFAULT 0
);

CREATE TABLE portal_pagedoc (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    treeid int NOT NULL,
    mid int NOT NULL,
    uid int NOT NULL DEFAULT 0,
    username nvarchar(50) NULL,
    guid nvarchar(50) NOT NULL,          -- asked for with the id by binn.ashx
    filename nvarchar(200) NOT NULL,
    contenttype nvarchar(100) NOT NULL,
    length int NOT NULL,
    docs varbinary(max) NULL,
    isdelete int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate()
);

CREATE TABLE portal_pageform (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    treeid int NOT NULL,
    mid int NOT NULL,
    uid int NOT NULL DEFAULT 0,
    title nvarchar(200) NULL,
    titleimg nvarchar(200) NULL,
    contents nvarchar(max) NULL,
    isdelete int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate()
);

-- Photos of a tree page; ispass: 1 approved, 0 not yet, -2 sent for audit; auditstatus: 1 agreed, -1 refused.
CREATE TABLE portal_pageimage (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    treeid int NOT NULL,
    mid int NOT NULL,
    uid int NOT NULL DEFAULT 0,
    username nvarchar(50) NULL,
    filename nvarchar(200) NOT NULL,
    ext nvarchar(20) NULL,
    size int NULL,
    contenttype nvarchar(100) NOT NULL,
    length int NOT NULL,
    imagedata varbinary(max) NULL,
    imagethumdata varbinary(max) NULL,
    ispass int NOT NULL DEFAULT 0,
    auditstatus int NOT NULL DEFAULT 0,
    isdelete int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate()
);

-- Application forms / votes: their definitions (survery_defineactive) and the filled-in items (survery_lists, listed
-- through v_pagevote); ispass and auditstatus as for portal_pageimage; process = 1: sent for audit.
CREATE TABLE survery_defineactive (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    treeid int NOT NULL,
    uid int NOT NULL DEFAULT 0,
    title nvarchar(200) NULL,
    createdate datetime NULL DEFAULT getdate()
);

CREATE TABLE survery_lists (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    treeid int NOT NULL,
    activeid int NOT NULL DEFAULT 0,     -- its survery_defineactive
    uid int NOT NULL DEFAULT 0,
    username nvarchar(50) NULL,
    orderno nvarchar(50) NULL,
    title nvarchar(200) NULL,
    contents nvarchar(max) NULL,
    isfull int NOT NULL DEFAULT 0,
    isdelete int NOT NULL DEFAULT 0,
    process int NOT NULL DEFAULT 0,
    ispass int NOT NULL DEFAULT 0,
    auditstatus int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate()
);

CREATE VIEW v_pagevote AS
select id, treeid, activeid, uid, username, orderno, title, contents, isfull, isdelete, process, ispass, auditstatus, createdate from survery_lists;

-- Every item that can be sent for audit, with the table that holds it.
CREATE VIEW v_portalpage AS
select id, treeid, 'survery_lists' as tablename from survery_lists
union all
select id, treeid, 'portal_pageimage' as tablename from portal_pageimage;

-- An item's audit log: fromid sent it to toid; isprocess = 1 when toid has dealt with it, isread = 1 once toid read it.
CREATE TABLE portal_page_audit_log (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    itemid int NOT NULL,
    treeid int NOT NULL,
    username nvarchar(50) NULL,
    notes nvarchar(max) NULL,
    action nvarchar(50) NULL,
    fromid int NOT NULL DEFAULT 0,
    toid int NOT NULL DEFAULT 0,
    isprocess int NOT NULL DEFAULT 0,
    isread int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate()
);

-- Forums: big categories, boards, topics, replies. posttype: 0 a plain topic; on top in its board (1), in its big
-- category (2), everywhere (3). The user columns of users_users (uid, sex, email, ...) are not repeated here.
CREATE TABLE portal_forums_big (
    bigid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    bigname nvarchar(100) NOT NULL,
    orderid int NOT NULL DEFAULT 0
);

CREATE TABLE portal_forums_small (
    smallid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    bigid int NOT NULL,
    smallname nvarchar(100) NOT NULL,
    intro nvarchar(500) NULL DEFAULT '',
    borderids nvarchar(200) NULL DEFAULT '',
    bordernames nvarchar(200) NULL DEFAULT '',
    readroles nvarchar(500) NULL DEFAULT '',
    writeroles nvarchar(500) NULL DEFAULT '',
    ishidden int NOT NULL DEFAULT 0,
    orderid int NOT NULL DEFAULT 0
);

CREATE TABLE portal_forums_post (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    smallid int NOT NULL,
    title nvarchar(200) NOT NULL,
    contents nvarchar(max) NULL,
    senderid int NOT NULL,
    sendername nvarchar(50) NULL,
    posttype int NOT NULL DEFAULT 0,
    hearttype nvarchar(20) NULL DEFAULT '',
    style nvarchar(200) NULL DEFAULT '',  -- the title's CSS (NewsHelper.FontStyle)
    click int NOT NULL DEFAULT 0,
    replycount int NOT NULL DEFAULT 0,
    islock int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate(),
    lastreplytime datetime NULL DEFAULT getdate(),
    lastreplyname nvarchar(50) NULL DEFAULT ''
);

CREATE TABLE portal_forums_reply (
    replyid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    postid int NOT NULL,
    smallid int NOT NULL,
    title nvarchar(200) NULL,
    contents nvarchar(max) NULL,
    replyuid int NOT NULL,
    replyname nvarchar(50) NULL,
    createdate datetime NULL DEFAULT getdate()
);

CREATE VIEW v_forums_menu AS
select S.*, B.bigname, (select count(*) from portal_forums_post P where P.smallid = S.smallid) as postcount
from portal_forums_small S join portal_forums_big B on B.bigid = S.bigid;

-- News, documents, announcements, jobs and photos of a module, each in categories.
CREATE TABLE portal_newscat (
    catid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    moduleid int NOT NULL,
    catname nvarchar(100) NOT NULL,
    orderid int NOT NULL DEFAULT 0
);

CREATE TABLE portal_news (
    itemid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    moduleid int NOT NULL,
    catid int NOT NULL DEFAULT 0,
    title nvarchar(200) NOT NULL,
    intro nvarchar(500) NULL,
    contents nvarchar(max) NULL,         -- the first page; the next ones are portal_newspages
    url nvarchar(500) NULL DEFAULT '',   -- not empty: the news item is that address
    click int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate()
);

CREATE TABLE portal_newspages (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    newsid int NOT NULL,
    pageindex int NOT NULL DEFAULT 0,
    pagecontents nvarchar(max) NULL
);

CREATE VIEW v_news AS
select N.*, C.catname from portal_news N left join portal_newscat C on C.catid = N.catid;

CREATE TABLE Portal_Documents (
    itemid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    moduleid int NOT NULL,
    catid int NOT NULL DEFAULT 0,
    title nvarchar(200) NOT NULL,
    filename nvarchar(200) NULL,
    click int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate()
);

-- catid is the key; id only orders categories of equal orderid.
CREATE TABLE Portal_Announcementscat (
    catid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    id int NULL,
    moduleid int NOT NULL,
    catname nvarchar(100) NOT NULL,
    orderid int NOT NULL DEFAULT 0,
    opusername nvarchar(50) NULL,
    uid int NULL
);

CREATE TABLE portal_announcements (
    itemid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    moduleid int NOT NULL,
    catid int NOT NULL DEFAULT 0,
    uid int NOT NULL DEFAULT 0,
    title nvarchar(200) NOT NULL,
    intro nvarchar(500) NULL,
    detail nvarchar(max) NULL,
    releasedepartment nvarchar(100) NULL,
    username nvarchar(50) NULL,
    istop int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate()
);

CREATE VIEW v_Announcements AS
select A.*, M.tabid from portal_announcements A left join portal_modules M on M.moduleid = A.moduleid;

CREATE TABLE portal_jobcat (
    catid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    moduleid int NOT NULL,
    catname nvarchar(100) NOT NULL,
    orderid int NOT NULL DEFAULT 0
);

CREATE TABLE portal_job (
    itemid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    moduleid int NOT NULL,
    catid int NOT NULL DEFAULT 0,
    jobtitle nvarchar(200) NOT NULL,
    department nvarchar(100) NULL,
    contents nvarchar(max) NULL,
    createdate datetime NULL DEFAULT getdate()
);

CREATE TABLE portal_photocategory (
    catid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    moduleid int NOT NULL,
    catname nvarchar(100) NOT NULL,
    orderid int NOT NULL DEFAULT 0
);

-- A photo of a group (an album); istop = 1: the group's default photo; url not empty: the group is that address.
CREATE TABLE portal_photoes (
    itemid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    groupid int NOT NULL DEFAULT 0,
    moduleid int NOT NULL,
    catid int NOT NULL DEFAULT 0,
    title nvarchar(200) NULL,
    description nvarchar(max) NULL,
    url nvarchar(500) NULL DEFAULT '',
    imageurl nvarchar(500) NULL,
    orderid int NOT NULL DEFAULT 0,
    istop int NOT NULL DEFAULT 0,
    createdate datetime NULL DEFAULT getdate()
);

-- The guest message board: its settings (one row; none: all 0), categories (sendto: who is mailed), messages
-- (pid: the message it answers; ispass = 0 while it waits for audit).
CREATE TABLE portal_messageconfig (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    needaudit int NOT NULL DEFAULT 0,
    usesecuritycode int NOT NULL DEFAULT 0,
    usehtmlcode int NOT NULL DEFAULT 0
);

CREATE TABLE portal_messagecat (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    catname nvarchar(100) NOT NULL,
    sendto nvarchar(200) NULL,
    orderid int NOT NULL DEFAULT 0
);

CREATE TABLE portal_messages (
    itemid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    pid int NOT NULL DEFAULT 0,
    catid int NOT NULL DEFAULT 0,
    title nvarchar(200) NULL,
    contents nvarchar(max) NULL,
    username nvarchar(50) NULL,
    mobile nvarchar(50) NULL,
    email nvarchar(100) NULL,
    ip nvarchar(50) NULL,
    ispass int NOT NULL DEFAULT 1,
    createdate datetime NULL DEFAULT getdate()
);

-- A user's own links (myid: their uid), six rows each.
CREATE TABLE portal_mycustom (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    myid int NOT NULL,
    url nvarchar(500) NULL,
    name nvarchar(100) NULL
);

-- The portal's administrator: admin / P@ssw0rd, as the back office's.
INSERT INTO users_roles (rolename) VALUES (N'Administrators');
INSERT INTO users_roles (rolename) VALUES (N'PowerUsers');
INSERT INTO users_users (username, password, displayname) VALUES (N'admin', '161EBD7D45089B3446EE4E0D86DBCF92', N'管理员');
INSERT INTO users_usersinroles (uid, rolename) VALUES (1, N'Administrators');
