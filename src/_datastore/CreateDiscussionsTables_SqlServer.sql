-- Syvivik.Discussions schema for SQL Server (DatabaseEnum.SqlServer).
-- Run by the dbCommand getter (Discussions.Properties.cs) when the table Syvivik_Discussions_Categories does not
-- exist; it splits this file on GO lines. The SQL Server branch inserts no rows itself, so the last batch does.
-- INT -> Int32, BIT -> Boolean, DATETIME -> DateTime, NVARCHAR -> String, as the code casts them.
-- Use a case-insensitive collation (the code writes BODY for Body and Table_Name for TABLE_NAME).
CREATE TABLE Syvivik_Discussions_Categories (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PID INT NOT NULL DEFAULT 0,
  Title NVARCHAR(255) NULL,
  Description NVARCHAR(MAX) NULL,
  AddedByUserID INT NULL,
  Timestamp DATETIME NULL,
  SortOrder INT NOT NULL DEFAULT 0
)
GO
CREATE TABLE Syvivik_Discussions_Configure (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  RootCategoriesCanBeAddedBy NVARCHAR(20) NULL,
  CategoriesCanBeAddedBy NVARCHAR(20) NULL,
  CategoriesCanBeEditedBy NVARCHAR(20) NULL,
  CategoriesCanBeDeletedBy NVARCHAR(20) NULL,
  RootDiscussionsCanBeAddedBy NVARCHAR(20) NULL,
  DiscussionsCanBeAddedBy NVARCHAR(20) NULL,
  DiscussionsCanBeEditedBy NVARCHAR(20) NULL,
  DiscussionsCanBeDeletedBy NVARCHAR(20) NULL,
  DiscussionsCanBeStickedBy NVARCHAR(20) NULL,
  RepliesCanBeAddedBy NVARCHAR(20) NULL,
  RepliesCanBeEditedBy NVARCHAR(20) NULL,
  RepliesCanBeDeletedBy NVARCHAR(20) NULL,
  RepliesCanBeReportedBy NVARCHAR(20) NULL,
  CaptchaIsOnFor NVARCHAR(20) NULL,
  GuestCanPM BIT NULL,
  GuestCanVote BIT NULL,
  FacebookIsDefaultSelected BIT NULL,
  MaxUploadFileSize INT NULL,
  HotTopicReplyCount INT NULL,
  HotTopicDayCount INT NULL,
  SmartMenuHomePage NVARCHAR(MAX) NULL,
  Status NVARCHAR(50) NULL,
  Started NVARCHAR(255) NULL
)
GO
CREATE TABLE Syvivik_Discussions_DUser_Type (
  ID INT NOT NULL PRIMARY KEY,
  Title NVARCHAR(50) NULL
)
GO
CREATE TABLE Syvivik_Discussions_DUser (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  UserTypeID INT NOT NULL DEFAULT 3,
  Nickname NVARCHAR(100) NULL,
  Password NVARCHAR(100) NULL,
  Email NVARCHAR(255) NULL,
  Nickpic NVARCHAR(255) NULL,
  Signature NVARCHAR(MAX) NULL,
  RegisterTime DATETIME NULL,
  LastLogon DATETIME NULL,
  NotifyOnReplyToOwnPosts BIT NULL,
  NotifyOnReceivePersonalMessage BIT NULL,
  RememberUsername BIT NULL,
  RememberPassword BIT NULL,
  IsApproved BIT NULL
)
GO
CREATE TABLE Syvivik_Discussions_Discussions (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  CategoryID INT NOT NULL DEFAULT 0,
  UniqueIdent NVARCHAR(50) NULL,
  Title NVARCHAR(255) NULL,
  PageIdent NVARCHAR(255) NULL,
  Status NVARCHAR(20) NULL,
  Sticky BIT NULL,
  ViewCount INT NULL
)
GO
CREATE TABLE Syvivik_Discussions_Posts (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PID INT NOT NULL DEFAULT 0,
  DiscussionID INT NOT NULL,
  CategoryID INT NULL,
  UserID INT NULL,
  Nickname NVARCHAR(100) NULL,
  Email NVARCHAR(255) NULL,
  Body NVARCHAR(MAX) NULL,
  Timestamp DATETIME NULL,
  IsDiscussionStart BIT NOT NULL DEFAULT 0,
  IsPoll BIT NULL,
  UniqueIdent NVARCHAR(50) NULL
)
GO
CREATE TABLE Syvivik_Discussions_Notifications (
  UserID INT NOT NULL,
  DiscussionID INT NOT NULL,
  PRIMARY KEY (UserID, DiscussionID)
)
GO
CREATE TABLE Syvivik_Discussions_PersonalMessages (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  Title NVARCHAR(255) NOT NULL,
  Body NVARCHAR(MAX) NULL,
  TargetUserID INT NOT NULL,
  SourceUserID INT NULL,
  Timestamp DATETIME NOT NULL,
  Viewed BIT NOT NULL DEFAULT 0
)
GO
CREATE TABLE Syvivik_Discussions_Poll_Questions (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PostID INT NOT NULL,
  Title NVARCHAR(255) NULL,
  SortOrder INT NULL,
  UniqueIdent NVARCHAR(50) NULL
)
GO
CREATE TABLE Syvivik_Discussions_Poll_Answers (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  QuestionID INT NOT NULL,
  Title NVARCHAR(255) NULL,
  SortOrder INT NULL
)
GO
CREATE TABLE Syvivik_Discussions_Poll_QuestionAnswer (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PostID INT NOT NULL,
  SessionID NVARCHAR(100) NULL,
  QuestionID INT NOT NULL,
  AnswerID INT NULL,
  UserID INT NULL,
  Timestamp DATETIME NULL
)
GO
CREATE TABLE Syvivik_Discussions_Reported (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PostID INT NOT NULL,
  UserID INT NULL,
  Timestamp DATETIME NULL
)
GO
CREATE TABLE Syvivik_Discussions_Votes (
  ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
  PostID INT NOT NULL,
  UpDown INT NOT NULL,
  UserID INT NULL,
  Timestamp DATETIME NULL
)
GO
-- Default rows, the same the MySQL branch inserts in code (Discussions.Properties.cs): one Configure row with every
-- setting NULL (the code's defaults), the three user types and the admin user (admin / admin: change it).
INSERT INTO Syvivik_Discussions_Configure (SmartMenuHomePage) VALUES (NULL)
INSERT INTO Syvivik_Discussions_DUser_Type (ID, Title) VALUES (1, 'Admin')
INSERT INTO Syvivik_Discussions_DUser_Type (ID, Title) VALUES (2, 'Moderator')
INSERT INTO Syvivik_Discussions_DUser_Type (ID, Title) VALUES (3, 'Standard')
INSERT INTO Syvivik_Discussions_DUser (UserTypeID, Nickname, Password, IsApproved) VALUES (1, 'admin', 'admin', 1)
GO
