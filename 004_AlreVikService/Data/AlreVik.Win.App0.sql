-- Schema of the empty database AlreVik.Win.App0.dat (DbService copies it to AlreVik.Win.App.dat on first run).
-- Regenerate: rm -f AlreVik.Win.App0.dat && sqlite3 AlreVik.Win.App0.dat < AlreVik.Win.App0.sql
PRAGMA page_size = 1024;
CREATE TABLE Tb_Agents(Id INTEGER PRIMARY KEY AUTOINCREMENT, MyJid TEXT, PortalJid TEXT, AgentJid TEXT, Name TEXT, NamePinYin TEXT,
  Nickname TEXT, AgentTypeId TEXT, JobNo TEXT, AgentRole TEXT, State TEXT, TenantId TEXT);
CREATE TABLE Tb_Record_CommonInfo_Type(Id INTEGER PRIMARY KEY AUTOINCREMENT, MyJid TEXT, PathId TEXT, Content TEXT);
CREATE TABLE Tb_Record_CommonInfo_Detail(Id INTEGER PRIMARY KEY AUTOINCREMENT, MyJid TEXT, PathId TEXT, Type TEXT, Subtype TEXT, Content TEXT);
CREATE TABLE Tb_Record_Huddle(Id INTEGER PRIMARY KEY AUTOINCREMENT, MyJid TEXT, FromJid TEXT, FromName TEXT, RoomJid TEXT, MessageID TEXT,
  MessageType TEXT, TimeStamp DATETIME, DbTime DATETIME, TextBody TEXT, Html TEXT, ThreadID TEXT, SendOrRcvTag TEXT, InfoType INTEGER,
  IsRead TEXT, IsDelete TEXT, CustomerJid TEXT, IsConsultation TEXT);
CREATE TABLE Tb_Record_Chat(Id INTEGER PRIMARY KEY AUTOINCREMENT, MyJid TEXT, ChatorJid TEXT, FromJid TEXT, FromName TEXT, ToJid TEXT,
  ToName TEXT, MessageID TEXT, MessageType TEXT, TimeStamp DATETIME, DbTime DATETIME, TextBody TEXT, Html TEXT, ThreadID TEXT,
  SendOrRcvTag TEXT, InfoType INTEGER, IsRead TEXT, IsDelete TEXT);
CREATE TABLE Tb_Record_ChatSum(Id INTEGER PRIMARY KEY AUTOINCREMENT, MyJid TEXT, ShowJidOrRoomId TEXT, ShowName TEXT, ContactType INTEGER,
  DbTime DATETIME, ZDTime DATETIME, TimeStamp DATETIME, PartMessage TEXT, InfoType INTEGER, IsDelete TEXT);
CREATE TABLE Tb_Record_Notice(Id INTEGER PRIMARY KEY AUTOINCREMENT, MyJid TEXT, PortalJid TEXT, NoticeId TEXT, Title TEXT, Content TEXT,
  CreateTime DATETIME, DbTime DATETIME, IsRead TEXT, IsDelete TEXT, Author TEXT, Creator TEXT);
CREATE TABLE Tb_UserSysSetting(SendShortcutKey TEXT, EmotionShortcutKey TEXT, SendFileShortcutKey TEXT, ScreenshotsShortcutKey TEXT,
  CyyShotcutKey TEXT, ZnfzShotcutKey TEXT, LsxxShotcutKey TEXT, SwitchChatorShotcutKey TEXT, IsRingRemind TEXT, QyjrRing TEXT,
  ZlcswjRing TEXT, QyxxRing TEXT, QyxxcswjRing TEXT, XxRing TEXT, LjxcRing TEXT);
CREATE TABLE Tb_SysInfo(DbVersion TEXT, AppCurrentVersion TEXT);
CREATE TABLE Tb_Record_AuxiliaryModule_Selected(MyJid TEXT, ModuleId TEXT, ModuleName TEXT);
INSERT INTO Tb_UserSysSetting VALUES('Enter', 'Alt + B', 'Alt + F', 'Alt + E', 'Ctrl + J', 'Ctrl + F', 'Ctrl + H', '', 'y', '', '', '', '', '', '');
INSERT INTO Tb_SysInfo VALUES('1', '');
