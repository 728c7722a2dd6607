/*
 * Brings a database up to successive schema versions by running fixed T-SQL strings, one numbered
 * step per method. Each UpgradeSchemaN method opens its own context, sends a single string (often
 * several statements joined into one batch) through Database.ExecuteSqlCommand, and disposes the
 * context, so the steps share no state and a failure in one leaves the earlier steps applied. The
 * early steps seed one administrator account, 14 permissions, one role and the links between them,
 * all tied together by GUIDs that are repeated across methods. The later steps add columns,
 * tables, a reporting view, a foreign key and lookup rows. Many steps rely on objects made by
 * earlier ones, so they must run in ascending order, and none checks whether its change is already
 * present.
 */
using Models;
using Portal.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Web;

namespace Portal.Extentions
{
    /// <summary>
    /// Holds only static, parameterless steps with no return value, so any progress tracking lives
    /// with the caller. A step that adds a column or creates a table or view raises a SQL error if
    /// that object already exists, so each step must run exactly once per database.
    /// </summary>
    public static class SchemaVersions
    {
        /// <summary>
        /// Inserts the administrator row into Users with a fixed Id. Steps 7 and 8 repeat that Id
        /// to attach the role and per-user permissions, so changing it here means changing it there
        /// too.
        /// </summary>
        public static void UpgradeSchema1()
        {
            // The context exists only to reach Database.ExecuteSqlCommand, and the using block
            // releases its connection as soon as the statement finishes.
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                //Insert user
                string queryString = @"INSERT [dbo].[Users] ([Id], [Email], [EmailConfirmed], [PasswordHash], 
[SecurityStamp], [PhoneNumber], [PhoneNumberConfirmed], [TwoFactorEnabled],
 [LockoutEndDateUtc], [LockoutEnabled], [AccessFailedCount], [UserName], 
 [FirstName], [LastName], [IsActive], [ProfilePicture], [Discriminator]) 
VALUES (N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'admin@admin.com', 0,
 @passwordHash, 
 @securityStamp, NULL, 0, 1, NULL, 0, 0, N'admin', N'system', N'admin', 1, NULL, N'User')";
                // The password hash and security stamp are read from the AdminPasswordHash and
                // AdminSecurityStamp app settings and passed as SQL parameters rather than spliced
                // into the text. AppSettings returns null for a missing key, so both keys must be
                // configured before this step runs. The literal values give the account
                // EmailConfirmed 0, TwoFactorEnabled 1, LockoutEnabled 0 and IsActive 1, and the
                // Discriminator is 'User'.
                Changecontext.Database.ExecuteSqlCommand(
                 queryString, new System.Data.SqlClient.SqlParameter("@passwordHash", System.Web.Configuration.WebConfigurationManager.AppSettings["AdminPasswordHash"]),
                 new System.Data.SqlClient.SqlParameter("@securityStamp", System.Web.Configuration.WebConfigurationManager.AppSettings["AdminSecurityStamp"]));
            }
        }
        /// <summary>
        /// Seeds the five permissions of the Roles group (Edit, View, Add, Delete, List), each with
        /// a fixed GUID Id. Steps 6 and 8 refer to these GUIDs by value.
        /// </summary>
        public static void UpgradeSchema2()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'33d5b5b0-cdaa-4707-81cb-718d8310b375', N'RolesEdit', N'Allow edit roles', N'Edit', N'Roles', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'96b4a38b-7ee9-4913-ab7f-453ad3add744', N'RolesView', N'Allow Roles View', N'View', N'Roles', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'c16aa714-26e7-4dde-b0d0-05d7e2265bc5', N'RolesAdd', N'Allow Roles Add', N'Add', N'Roles', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'd8405bd3-b87f-45e9-a312-4501f8e5d079', N'RolesDelete', N'Allow Roles Delete', N'Delete', N'Roles', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'f015163e-20f4-427a-b37d-d942ab21789d', N'RolesList', N'Allow Roles List', N'List', N'Roles', N'Permission');";
                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }
        /// <summary>
        /// Seeds the five permissions of the Permissions group (List, View, Edit, Add, Delete) with
        /// fixed GUID Ids. Steps 6 and 8 reuse these Ids.
        /// </summary>
        public static void UpgradeSchema3()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'81a95fa5-59a8-49c3-b9ec-0992966985af', N'PermissionsList', N'Access Permissions List', N'List', N'Permissions', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'1b75891c-bc99-4960-9fc8-d285dd8a1003', N'PermissionsView', N'Access Permissions View', N'View', N'Permissions', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'aeab3e66-4123-4252-8009-2bb3eb47819d', N'PermissionsEdit', N'Allow edit permissions
', N'Edit', N'Permissions', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'e66be23d-37d6-4920-b91f-a019a166c476', N'PermissionsAdd', N'Allow add new permissions
', N'Add', N'Permissions', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'c64be5df-a14d-474d-92e3-abe8448b2ae5', N'PermissionsDelete', N'Allow delete permissions', N'Delete', N'Permissions', N'Permission');";
                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }
        /// <summary>
        /// Seeds four permissions of the Users group: List, Add, View and Edit, with no Delete
        /// entry. With steps 2 and 3 this gives 14 permission rows in total, and those 14 are what
        /// steps 6 and 8 link.
        /// </summary>
        public static void UpgradeSchema4()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'0c3f04d0-a300-46cf-a492-c1a6c521b66a', N'UsersList', N'Allow Users List', N'List', N'Users', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'f6aa5b10-b4fc-4264-b2c0-3c84e23e73bf', N'UsersAdd', N'Allow add users
', N'Add', N'Users', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'c090f42d-cdcc-4894-b4c5-013fe0a6bff0', N'UsersView', N'Allow Users View', N'View', N'Users', N'Permission');
INSERT [dbo].[Permissions] ([Id], [Name], [Description], [PublicName], [GroupName], [Discriminator]) VALUES (N'cab56275-67e7-4559-beaa-0d29652277fb', N'UsersEdit', N'Allow edit users
', N'Edit', N'Users', N'Permission');";
                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Creates the single 'System Admin' role. The statement leaves Id out, so the database
        /// supplies it.
        /// </summary>
        public static void UpgradeSchema5()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                // Steps 6 and 7 hard-code RoleId 1, so they only point at this role when it is the
                // first row ever numbered in Roles.
                string queryString = @"INSERT [dbo].[Roles] ([Name], [Description], [DefaultPage]) VALUES (N'System Admin', N'This is full administrations role', NULL);";
                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }
        /// <summary>
        /// Grants role 1 each of the 14 permission GUIDs inserted by steps 2 to 4. This must run
        /// after those steps and after step 5 so that both sides of every pair exist.
        /// </summary>
        public static void UpgradeSchema6()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'0c3f04d0-a300-46cf-a492-c1a6c521b66a');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'1b75891c-bc99-4960-9fc8-d285dd8a1003');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'33d5b5b0-cdaa-4707-81cb-718d8310b375');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'81a95fa5-59a8-49c3-b9ec-0992966985af');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'96b4a38b-7ee9-4913-ab7f-453ad3add744');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'aeab3e66-4123-4252-8009-2bb3eb47819d');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'c090f42d-cdcc-4894-b4c5-013fe0a6bff0');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'c16aa714-26e7-4dde-b0d0-05d7e2265bc5');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'c64be5df-a14d-474d-92e3-abe8448b2ae5');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'cab56275-67e7-4559-beaa-0d29652277fb');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'd8405bd3-b87f-45e9-a312-4501f8e5d079');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'e66be23d-37d6-4920-b91f-a019a166c476');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'f015163e-20f4-427a-b37d-d942ab21789d');
INSERT [dbo].[RolePermissions] ([RoleId], [PermissionId]) VALUES (1, N'f6aa5b10-b4fc-4264-b2c0-3c84e23e73bf');";
                // All 14 INSERT statements go to the server as one batch in a single call.
                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }
        /// <summary>
        /// Puts the step 1 administrator (same GUID) into role 1. Both the user from step 1 and the
        /// role from step 5 must already exist.
        /// </summary>
        public static void UpgradeSchema7()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"INSERT [dbo].[UserRoles] ([UserId], [RoleId]) VALUES (N'32336486-9343-4e5b-bb0e-7b5a68ee9109', 1);";
                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Writes one UserPermissions row for the administrator per permission, covering the same
        /// 14 GUIDs as step 6, each with ParentRoleId 1 and Discriminator 'UserPermission'. The
        /// User_Id, IdentityRole_Id and IdentityUser_Id columns are explicitly NULL.
        /// </summary>
        public static void UpgradeSchema8()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                // In every row the RoleId column carries the same GUID as PermissionId, and UserId
                // is the step 1 administrator Id.
                string queryString = @"INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'0c3f04d0-a300-46cf-a492-c1a6c521b66a', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'0c3f04d0-a300-46cf-a492-c1a6c521b66a', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'1b75891c-bc99-4960-9fc8-d285dd8a1003', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'1b75891c-bc99-4960-9fc8-d285dd8a1003', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'33d5b5b0-cdaa-4707-81cb-718d8310b375', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'33d5b5b0-cdaa-4707-81cb-718d8310b375', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'81a95fa5-59a8-49c3-b9ec-0992966985af', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'81a95fa5-59a8-49c3-b9ec-0992966985af', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'96b4a38b-7ee9-4913-ab7f-453ad3add744', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'96b4a38b-7ee9-4913-ab7f-453ad3add744', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'aeab3e66-4123-4252-8009-2bb3eb47819d', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'aeab3e66-4123-4252-8009-2bb3eb47819d', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'c090f42d-cdcc-4894-b4c5-013fe0a6bff0', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'c090f42d-cdcc-4894-b4c5-013fe0a6bff0', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'c16aa714-26e7-4dde-b0d0-05d7e2265bc5', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'c16aa714-26e7-4dde-b0d0-05d7e2265bc5', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'c64be5df-a14d-474d-92e3-abe8448b2ae5', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'c64be5df-a14d-474d-92e3-abe8448b2ae5', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'cab56275-67e7-4559-beaa-0d29652277fb', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'cab56275-67e7-4559-beaa-0d29652277fb', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'd8405bd3-b87f-45e9-a312-4501f8e5d079', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'd8405bd3-b87f-45e9-a312-4501f8e5d079', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'e66be23d-37d6-4920-b91f-a019a166c476', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'e66be23d-37d6-4920-b91f-a019a166c476', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'f015163e-20f4-427a-b37d-d942ab21789d', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'f015163e-20f4-427a-b37d-d942ab21789d', 1, N'UserPermission', NULL, NULL, NULL);
INSERT [dbo].[UserPermissions] ([RoleId], [UserId], [PermissionId], [ParentRoleId], [Discriminator], [User_Id], [IdentityRole_Id], [IdentityUser_Id]) VALUES (N'f6aa5b10-b4fc-4264-b2c0-3c84e23e73bf', N'32336486-9343-4e5b-bb0e-7b5a68ee9109', N'f6aa5b10-b4fc-4264-b2c0-3c84e23e73bf', 1, N'UserPermission', NULL, NULL, NULL);";
                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Unlike the neighbouring steps, this one opens an Entity context built with the argument
        /// "Entity" and adds the nullable SGMessageID column to meetingusers through it.
        /// </summary>
        public static void UpgradeSchema9()
        {
            using (Entity Changecontext = new Entity("Entity"))
            {
                string queryString = @"ALTER TABLE meetingusers ADD SGMessageID NVARCHAR (MAX)  NULL ;";
                
                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Fills SGMessageID on every existing meetingusers row with the literal 'SGMESSAGE', since
        /// there is no WHERE clause. It depends on the column from step 9, and rows inserted later
        /// are not touched.
        /// </summary>
        public static void UpgradeSchema10()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"update Meetingusers set SGMessageID ='SGMESSAGE'";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Also runs through the Entity context. It adds a nullable SGMessageOpenDate datetime
        /// column to meetingusers, so existing rows read NULL.
        /// </summary>
        public static void UpgradeSchema11()
        {
            using (Entity Changecontext = new Entity("Entity"))
            {
                string queryString = @"ALTER TABLE meetingusers ADD SGMessageOpenDate datetime   NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds the same nullable SGMessageOpenDate column to the meeting table, this time through
        /// ApplicationDbContext.
        /// </summary>
        public static void UpgradeSchema12()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meeting ADD SGMessageOpenDate datetime   NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable SGMessageID column to meeting, matching the meetingusers column from
        /// step 9.
        /// </summary>
        public static void UpgradeSchema13()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meeting ADD SGMessageID NVARCHAR (MAX)  NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable SGFinalReportMessageID column to meetingusers. Step 15 back-fills it.
        /// </summary>
        public static void UpgradeSchema14()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meetingusers ADD SGFinalReportMessageID NVARCHAR (MAX)  NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Sets SGFinalReportMessageID to 'SGMESSAGE' on all existing meetingusers rows. It must
        /// follow step 14, which creates the column.
        /// </summary>
        public static void UpgradeSchema15()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"update Meetingusers set SGFinalReportMessageID ='SGMESSAGE'";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable text column IsMeetingStartOnTimeAnswer to meetingusers.
        /// </summary>
        public static void UpgradeSchema16()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meetingusers ADD IsMeetingStartOnTimeAnswer NVARCHAR (MAX)  NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Creates SendGridMessages with an identity key starting at 1 and nullable message id,
        /// event name, event date and email columns. It fails if the table already exists.
        /// </summary>
        public static void UpgradeSchema17()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"CREATE TABLE [dbo].[SendGridMessages](
	            [Id] [int] IDENTITY(1,1) NOT NULL , [XMESSAGEID] [nvarchar](max) NULL,
	            [eventName] [nvarchar](max)  NULL , [eventDate] [datetime] NULL,
	            [Email] [nvarchar](max) NULL , CONSTRAINT [PK_Messages] PRIMARY KEY CLUSTERED 
                (
                	[Id] ASC
                )WITH (STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] ";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds five nullable NVARCHAR(MAX) answer columns to meetingusers in one batch. If any
        /// ALTER fails, the exception surfaces from this single call.
        /// </summary>
        public static void UpgradeSchema18()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meetingusers ADD DoYouKnowMeetingKindAnswer1to1 NVARCHAR (MAX)  NULL ;";
                // Each appended piece ends in a semicolon, so the concatenated string stays a list
                // of separate ALTER statements.
                queryString += "ALTER TABLE meetingusers ADD  MeetingKindAnswer1to1 NVARCHAR (MAX)  NULL ;";
                queryString += "ALTER TABLE meetingusers ADD OtherMeetingKindAnswer1to1 NVARCHAR (MAX)  NULL ;";
                queryString += "ALTER TABLE meetingusers ADD MeetingAdvanceAnswer1to1 NVARCHAR (MAX)  NULL ;";
                queryString += "ALTER TABLE meetingusers ADD QuestionsNotAnswerAnswer1to1 NVARCHAR (MAX)  NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds MeetingFeelingAnswer to meetingusers. The step 27 view reads this column, so it
        /// must exist first.
        /// </summary>
        public static void UpgradeSchema19()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meetingusers ADD MeetingFeelingAnswer NVARCHAR (MAX)  NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Creates the StreaksType lookup table with an identity Id and a nullable TypeName.
        /// </summary>
        public static void UpgradeSchema20()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"CREATE TABLE [dbo].[StreaksType](
	            [Id] [int] IDENTITY(1,1) NOT NULL ,
	            [TypeName] [nvarchar](max)  NULL ,
                CONSTRAINT [PK_streaksType] PRIMARY KEY CLUSTERED 
                (
                	[Id] ASC
                )WITH (STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] ";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Creates Streaks with nullable description, value, type, participant, active flag and
        /// date columns. The schema declares no foreign keys, so TypeId and ParticipateId are not
        /// checked against any table.
        /// </summary>
        public static void UpgradeSchema21()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"CREATE TABLE [dbo].[Streaks](
	            [Id] [int] IDENTITY(1,1) NOT NULL ,
                [Description] [nvarchar](max)  NULL ,
	            [Value] [int]   NULL ,
	            [TypeId] [int]  NULL ,
	            [ParticipateId] [int]  NULL ,
                [isActive] [bit]  NULL ,
                [StreakDate] [datetime]  NULL ,
                CONSTRAINT [PK_streaks] PRIMARY KEY CLUSTERED 
                (
                	[Id] ASC
                )WITH (STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] ";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable MeetingId int to Streaks. This depends on step 21 having created the
        /// table, and no foreign key is declared.
        /// </summary>
        public static void UpgradeSchema22()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE Streaks ADD MeetingId int  NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable TemplateSent text column to meeting.
        /// </summary>
        public static void UpgradeSchema23()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meeting ADD TemplateSent NVARCHAR (MAX)   NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds Days, Weeks and Months text columns to RecurringMeeting in one three-statement
        /// batch.
        /// </summary>
        public static void UpgradeSchema24()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE RecurringMeeting ADD Days NVARCHAR (MAX)   NULL ;";
                queryString+=@"ALTER TABLE RecurringMeeting ADD  Weeks NVARCHAR (MAX)   NULL ;";
                queryString += @"ALTER TABLE RecurringMeeting ADD Months NVARCHAR (MAX)   NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable ByMonthDay integer column to RecurringMeeting.
        /// </summary>
        public static void UpgradeSchema25()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE RecurringMeeting ADD ByMonthDay int   NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds OtherMeetingAdvanceAnswer1to1 to meetingusers, next to the 1to1 answer columns from
        /// step 18.
        /// </summary>
        public static void UpgradeSchema26()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meetingusers ADD OtherMeetingAdvanceAnswer1to1 NVARCHAR (MAX)  NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Creates View_Meeting, one row per meeting with participant statistics. It reads
        /// MeetingFeelingAnswer (step 19) and MeetingAdvanceAnswer1to1 (step 18), so it must follow
        /// both. Because it uses Right Join Meeting, a meeting with no meetingusers rows still
        /// appears, with NULL in every MeetingResult column.
        /// </summary>
        public static void UpgradeSchema27()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                // Mapping scores the feeling words: Blocked, Overwhelmed and Disengaged score 2,
                // Fine 2.5, and Productive, Curious and Energized 6. Each user's answer joins to
                // every word it contains. UserVote is the sum of the matches, doubled when at most
                // one row matched. For example, "Fine" gives 2.5*2=5, "Productive, Curious" gives
                // 6+6=12, and no match gives 0. BarometerPercentage is the average vote plus 4.
                // Votes 5 and 12 give 8.5+4=12.5, which is state 5. A lone "Blocked" gives 8,
                // which is state 1. Anything above 16 maps to 0.
                string queryString = @"Create View View_Meeting
with encryption
As
	With Mapping As(
		Select Name = 'Blocked', value = 2 Union
		Select Name = 'Overwhelmed', value = 2 Union
		Select Name = 'Disengaged', value = 2 Union
		Select Name = 'Fine', value = 2.5 Union
		Select Name = 'Productive', value = 6 Union
		Select Name = 'Curious', value = 6 Union
		Select Name = 'Energized', value = 6
	),
	MeetingUsersData As(
		Select Id, MeetingId, MeetingFeelingAnswer, EffectiveMeetingAnswer, MeetingAdvanceAnswer1to1, UserVote = IsNull(IIF(Count(ID) < 2, Sum(m.value) * 2, Sum(m.value)), 0)
		From MeetingUsers
		Left Join Mapping m on MeetingFeelingAnswer Is Not Null And MeetingFeelingAnswer Like '%' + m.Name + '%'
		Group by Id, MeetingId, MeetingFeelingAnswer, EffectiveMeetingAnswer, MeetingAdvanceAnswer1to1
	),
	MeetingResult As(
		Select
			MeetingId, NoOfParticipate = Count(MeetingId),
			MeetingAdvance = (Sum(IIF(MeetingAdvanceAnswer1to1 = 'Yes', 1, 0)) * 100) / Count(MeetingId),
			GotTheyNeedPercentage = (Sum(IIF(EffectiveMeetingAnswer = 'Yes', 1, 0)) * 100) / Count(MeetingId),
			BarometerPercentage = Avg(UserVote) + 4,
			BarometerState = Case
				When (Avg(UserVote) + 4) <= 8.2 Then 1
				When (Avg(UserVote) + 4) <= 9.4 Then 2
				When (Avg(UserVote) + 4) <= 10 Then 3
				When (Avg(UserVote) + 4) <= 11.2 Then 4
				When (Avg(UserVote) + 4) <= 12.9 Then 5
				When (Avg(UserVote) + 4) <= 14.4 Then 6
				When (Avg(UserVote) + 4) <= 16 Then 7
				Else 0
			End
		From MeetingUsersData
		Group By MeetingId
	)
	Select
		Meeting.Id, Meeting.MeetingID, Meeting.timeZone, Meeting.Status,
		Meeting.Subject, Meeting.StartDate,
		--Meeting.isFewParticpants, Meeting.RecurringMeeting,
		MeetingType = IIF(Meeting.isFewParticpants = 1, '1:1', 'Group Meeting'),
		IsRecurringMeeting = IIF(Meeting.RecurringMeeting = 1, 'Yes', 'No'),

		MeetingResult.NoOfParticipate,
		MeetingAdvance, MeetingResult.GotTheyNeedPercentage,
		MeetingResult.BarometerPercentage, MeetingResult.BarometerState,
		Meeting.SurvayLink, Meeting.formId

	From MeetingResult
	Right Join Meeting On Meeting.Id = MeetingResult.MeetingId
";

                // MeetingAdvance and GotTheyNeedPercentage use integer division: 1 'Yes' out of 3
                // participants gives 100/3 = 33. Count(MeetingId) counts every participant row,
                // including those that gave no answer.
                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Creates the MeetingType lookup table and adds a nullable MeetingtypeId to meeting in the
        /// same batch, so the column exists before step 29 links it.
        /// </summary>
        public static void UpgradeSchema28()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"CREATE TABLE [dbo].[MeetingType](
	            [Id] [int] IDENTITY(1,1) NOT NULL ,
	            [Name] [nvarchar](max)   NULL ,
            
                 CONSTRAINT [PK_MeetingTypeName] PRIMARY KEY CLUSTERED 
                (
                	[Id] ASC
                )WITH (STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] ;";
                // The CREATE TABLE text ends with a semicolon, so this ALTER is appended as its
                // own statement.
                queryString += "ALTER TABLE meeting ADD MeetingtypeId int  NULL; ";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a foreign key from Meeting.MeetingtypeId to MeetingType.Id. It succeeds on existing
        /// data because every MeetingtypeId is still NULL after step 28, and NULLs are not checked.
        /// </summary>
        public static void UpgradeSchema29()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                // No constraint name is given, so SQL Server generates one.
                string queryString = @"Alter table Meeting Add FOREIGN KEY (MeetingtypeId) REFERENCES MeetingType(Id)";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Seeds the three meeting types. It runs after the foreign key exists, so meetings can
        /// then point at these rows.
        /// </summary>
        public static void UpgradeSchema30()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                // The Ids come from IDENTITY(1,1) in statement order. On a fresh table, One To One
                // becomes 1, Group Meeting 2 and Group Meeting [Big] 3.
                string queryString = @"INSERT [dbo].[MeetingType] ( [Name]) VALUES (N'One To One');
               INSERT [dbo].[MeetingType] ( [Name]) VALUES (N'Group Meeting');
               INSERT [dbo].[MeetingType] ( [Name]) VALUES (N'Group Meeting [Big]');";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds three nullable text columns for form token, network id and agent to meetingusers in
        /// one batch.
        /// </summary>
        public static void UpgradeSchema31()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meetingusers ADD TypeFormToken NVARCHAR (MAX)  NULL ;";
                queryString += "ALTER TABLE meetingusers ADD TypeFormNetworkId NVARCHAR (MAX)  NULL ;";
                queryString += "ALTER TABLE meetingusers ADD TypeFormAgent NVARCHAR (MAX)  NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable ParticpantRole column to meetingusers, keeping the column name spelled
        /// as the code spells it.
        /// </summary>
        public static void UpgradeSchema32()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meetingusers ADD ParticpantRole NVARCHAR (MAX)  NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Marks every existing meetingusers row as 'Required'. Rows added after this step get NULL
        /// unless the application sets the value.
        /// </summary>
        public static void UpgradeSchema33()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"update Meetingusers set ParticpantRole ='Required'";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Creates the UnSubscripers table with an identity key and nullable text, id and date
        /// columns. No link to another table is declared.
        /// </summary>
        public static void UpgradeSchema34()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"CREATE TABLE [dbo].[UnSubscripers](
	            [Id] [int] IDENTITY(1,1) NOT NULL ,
                [UnSubscripers] [nvarchar](max)  NULL ,
                [UnSubscriperId] [int]  NULL ,
                [UnSubscripeDate] [datetime]  NULL ,
                CONSTRAINT [PK_unsubscripe] PRIMARY KEY CLUSTERED 
                (
                	[Id] ASC
                )WITH (STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] ";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }
        /// <summary>
        /// Adds four notification flags to Participate as NOT NULL with DEFAULT 1.
        /// </summary>
        public static void UpgradeSchema35()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                // Declaring the default alongside NOT NULL lets SQL Server fill existing rows with
                // 1, so the ALTER succeeds on a non-empty table and every existing participant
                // starts with all four notifications on.
                string queryString = @"ALTER TABLE Participate 
                            ADD WrapUpNotify  bit DEFAULT 1 NOT NULL,
                             ReportNotify  bit DEFAULT 1 NOT NULL,
                             ReminderNotify  bit DEFAULT 1 NOT NULL,
                             ReportNoticeNotify  bit DEFAULT 1 NOT NULL;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable ServiceEmail text column to meeting.
        /// </summary>
        public static void UpgradeSchema36()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meeting ADD ServiceEmail NVARCHAR (MAX) NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable CreatedDate to meeting. Existing meetings get NULL, since no default is
        /// declared.
        /// </summary>
        public static void UpgradeSchema37()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meeting ADD CreatedDate datetime NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable CreatedDate to Participate. As with meeting, existing rows are left
        /// NULL.
        /// </summary>
        public static void UpgradeSchema38()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE Participate ADD CreatedDate datetime NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable ModifiedDate to meeting with no default, so nothing here sets it.
        /// </summary>
        public static void UpgradeSchema39()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE meeting ADD ModifiedDate datetime NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Creates EMOJIAnswers, one row per emoji answer with a meeting id, participant id and
        /// emoji text, and no declared foreign keys.
        /// </summary>
        public static void UpgradeSchema40()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"CREATE TABLE [dbo].[EMOJIAnswers](
	            [Id] [int] IDENTITY(1,1) NOT NULL ,
                [MeetingId] [int]  NULL ,
                [ParticpantId] [int]  NULL ,
                [Emoji] [nvarchar](max)  NULL ,
                CONSTRAINT [PK_emojitable] PRIMARY KEY CLUSTERED 
                (
                	[Id] ASC
                )WITH (STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, OPTIMIZE_FOR_SEQUENTIAL_KEY = OFF) ON [PRIMARY]
                ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] ";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Adds a nullable SelfReflection text column to Meetingusers.
        /// </summary>
        public static void UpgradeSchema41()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE Meetingusers ADD SelfReflection nvarchar (max) NULL ;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }

        /// <summary>
        /// Changes the type of the existing MeetingScore column rather than adding one, so the
        /// column must already exist.
        /// </summary>
        public static void UpgradeSchema42()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                // decimal(9, 1) keeps one digit after the point and at most eight before it.
                // Existing values are rounded to one decimal place, and a value of 100000000 or
                // more makes the ALTER fail.
                string queryString = @"ALTER TABLE Meetingusers alter column MeetingScore decimal(9, 1) NULL;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }
        /// <summary>
        /// Adds RecurrenceId to Meeting as a nullable datetime, so every existing meeting reads
        /// NULL.
        /// </summary>
        public static void UpgradeSchema43()
        {
            using (ApplicationDbContext Changecontext = new ApplicationDbContext())
            {
                string queryString = @"ALTER TABLE Meeting add RecurrenceId datetime NULL;";

                Changecontext.Database.ExecuteSqlCommand(queryString);
            }
        }
    }

}
