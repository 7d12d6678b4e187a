-- AOFAX话路监控系统 数据库（MariaDB / MySQL，服务须以 lower_case_table_names=1 运行）
-- 中文以GB2312字节存入Latin-1列（见 MyCode.gb2312_iso8859）
CREATE DATABASE IF NOT EXISTS RENROVELTalk DEFAULT CHARACTER SET latin1;
CREATE USER IF NOT EXISTS 'RENROVEL'@'localhost' IDENTIFIED BY '<db-password>';
CREATE USER IF NOT EXISTS 'RENROVEL'@'%' IDENTIFIED BY '<db-password>';
GRANT ALL PRIVILEGES ON RENROVELTalk.* TO 'RENROVEL'@'localhost';
GRANT ALL PRIVILEGES ON RENROVELTalk.* TO 'RENROVEL'@'%';
FLUSH PRIVILEGES;
USE RENROVELTalk;

-- 通道实时状态
CREATE TABLE IF NOT EXISTS call_status (
  `no` int NOT NULL PRIMARY KEY,
  channel int NOT NULL DEFAULT 0,
  status int NOT NULL DEFAULT 0,
  type int NOT NULL DEFAULT 0,
  phone varchar(50) NOT NULL DEFAULT '',
  kharea varchar(100) NOT NULL DEFAULT '',
  `start` int NOT NULL DEFAULT 0,
  `end` int NOT NULL DEFAULT 0,
  username varchar(50) NOT NULL DEFAULT '',
  lastusername varchar(50) NOT NULL DEFAULT '',
  callnum int NOT NULL DEFAULT 0,
  remark varchar(500) NOT NULL DEFAULT '',
  vistorname varchar(100) NOT NULL DEFAULT '',
  vistorid varchar(50) NOT NULL DEFAULT '0',
  inputtime int NOT NULL DEFAULT 0,
  lastupdate int NOT NULL DEFAULT 0,
  voicename varchar(200) NOT NULL DEFAULT '',
  SelectKey varchar(20) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

-- 企业（傲发号）
CREATE TABLE IF NOT EXISTS tbl_enterpriseu (
  Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Acount varchar(50) NOT NULL DEFAULT '',
  local_ipcode varchar(20) NOT NULL DEFAULT '',
  local_prefix varchar(20) NOT NULL DEFAULT '',
  region varchar(50) NOT NULL DEFAULT '',
  local_ldcname varchar(50) NOT NULL DEFAULT '',
  SMSUserName varchar(50) NOT NULL DEFAULT '',
  SMSPassword varchar(50) NOT NULL DEFAULT '',
  SMSUserID varchar(50) NOT NULL DEFAULT '',
  SMSPlatform varchar(50) NOT NULL DEFAULT '',
  userchannel varchar(1000) NOT NULL DEFAULT '',
  trunkchannel varchar(1000) NOT NULL DEFAULT '',
  nosetchannel varchar(1000) NOT NULL DEFAULT '',
  victualchannel varchar(1000) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

-- 座席
CREATE TABLE IF NOT EXISTS tbl_user (
  Id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Tempid varchar(50) NOT NULL DEFAULT '0',
  Enterid int NOT NULL DEFAULT 0,
  name varchar(50) NOT NULL DEFAULT '',
  logname varchar(50) NOT NULL DEFAULT '',
  password varchar(100) NOT NULL DEFAULT '',
  rights int NOT NULL DEFAULT 0,
  department int NOT NULL DEFAULT 0,
  state int NOT NULL DEFAULT 0,
  logintype int NOT NULL DEFAULT 0,
  activestate int NOT NULL DEFAULT 0,
  smswitch int NOT NULL DEFAULT 0,
  smsright int NOT NULL DEFAULT 0,
  LoginTime datetime NULL,
  LogOutTime datetime NULL,
  updatetime datetime NULL
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tbl_userlogininfo (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  tempid varchar(50) NOT NULL DEFAULT '',
  userid varchar(50) NOT NULL DEFAULT '',
  logintime datetime NULL,
  logouttime datetime NULL
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tbl_dept (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  deptname varchar(50) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

-- 通道绑定
CREATE TABLE IF NOT EXISTS tbl_channelbind (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  enterid int NOT NULL DEFAULT 0,
  `no` int NOT NULL DEFAULT 0,
  phone varchar(50) NOT NULL DEFAULT '',
  Userid varchar(50) NOT NULL DEFAULT '',
  TrunksType int NOT NULL DEFAULT 0
) DEFAULT CHARSET=latin1;

-- 通话记录
CREATE TABLE IF NOT EXISTS tbl_callrecord (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `no` int NOT NULL DEFAULT 0,
  khname varchar(100) NOT NULL DEFAULT '',
  Kharea varchar(100) NOT NULL DEFAULT '',
  phone varchar(50) NOT NULL DEFAULT '',
  VoiceName varchar(200) NOT NULL DEFAULT '',
  type int NOT NULL DEFAULT 1,
  Kfname varchar(50) NOT NULL DEFAULT '',
  `start` int NOT NULL DEFAULT 0,
  Calltime int NOT NULL DEFAULT 0,
  logdate date NULL,
  vistorid varchar(50) NOT NULL DEFAULT '0',
  remark varchar(500) NOT NULL DEFAULT '',
  evaluat int NOT NULL DEFAULT 0,
  deletestatus int NOT NULL DEFAULT 0
) DEFAULT CHARSET=latin1;

-- 客户
CREATE TABLE IF NOT EXISTS tbl_vistor (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  vistorid varchar(50) NOT NULL DEFAULT '',
  name varchar(100) NOT NULL DEFAULT '',
  callnum int NOT NULL DEFAULT 0,
  remark varchar(500) NOT NULL DEFAULT '',
  Officephone varchar(50) NOT NULL DEFAULT '',
  Officephone1 varchar(50) NOT NULL DEFAULT '',
  Mobilephone varchar(50) NOT NULL DEFAULT '',
  Mobilephone1 varchar(50) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS web_vistor (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY
) DEFAULT CHARSET=latin1;

-- 号码归属地：固话区号、国际区号、手机号段
CREATE TABLE IF NOT EXISTS tbl_phonesource (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  citynum varchar(10) NOT NULL DEFAULT '',
  region varchar(50) NOT NULL DEFAULT '',
  cityname varchar(50) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tbl_country (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Ldc varchar(10) NOT NULL DEFAULT '',
  Countryname varchar(50) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tbl_telsource (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  num varchar(10) NOT NULL DEFAULT '',
  city varchar(50) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

-- 短信记录（type 5 为收到的短信；state 1 成功，大于1 失败待重发）
CREATE TABLE IF NOT EXISTS tbl_sendsms (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  EnterID int NOT NULL DEFAULT 0,
  content text,
  phone varchar(500) NOT NULL DEFAULT '',
  type int NOT NULL DEFAULT 0,
  khname varchar(100) NOT NULL DEFAULT '',
  kharea varchar(500) NOT NULL DEFAULT '',
  sendtime datetime NULL,
  logdate date NULL,
  adduserid varchar(50) NOT NULL DEFAULT '',
  state int NOT NULL DEFAULT 0,
  resendnum int NOT NULL DEFAULT 0,
  deletestatus int NOT NULL DEFAULT 0,
  messageid varchar(50) NOT NULL DEFAULT '',
  xh int NULL
) DEFAULT CHARSET=latin1;

-- 短信设置（内容字段为Base64）
CREATE TABLE IF NOT EXISTS tbl_setsms (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  EnterID int NOT NULL DEFAULT 0,
  IfOpenTrip int NOT NULL DEFAULT 0,
  IfOpenVoiceGroupCall int NOT NULL DEFAULT 0,
  ifOpenRecordSystemSend int NOT NULL DEFAULT 0,
  sendCallType int NOT NULL DEFAULT 0,
  sendTimeChoose int NOT NULL DEFAULT 0,
  tripcontent text,
  VoiceGroupCallPress1Content text,
  sendContent text,
  sendOutCallContent text,
  fromcontent text,
  tocontent text,
  fromsuffix int NOT NULL DEFAULT 0,
  tosuffix int NOT NULL DEFAULT 0,
  ifOpenReceiveSMS int NOT NULL DEFAULT 0,
  IfOpenblacklist int NOT NULL DEFAULT 0,
  SelectIntervalTime int NOT NULL DEFAULT 0
) DEFAULT CHARSET=latin1;

-- 短信黑名单
CREATE TABLE IF NOT EXISTS tbl_blacklist (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  EnterID int NOT NULL DEFAULT 0,
  phone varchar(50) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

-- 录音备份与报警设置
CREATE TABLE IF NOT EXISTS tbl_backupset (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  logname varchar(50) NOT NULL DEFAULT '',
  IsBack int NOT NULL DEFAULT 0,
  Starttime varchar(10) NOT NULL DEFAULT '',
  BackPath varchar(500) NOT NULL DEFAULT '',
  RetryQty int NOT NULL DEFAULT 0,
  IsAlarm int NOT NULL DEFAULT 0,
  AlarmShreshold varchar(10) NOT NULL DEFAULT '',
  IsDelete int NOT NULL DEFAULT 0,
  DelShreshold varchar(10) NOT NULL DEFAULT '',
  isvoicealarm int NOT NULL DEFAULT 0,
  voicename varchar(200) NOT NULL DEFAULT '',
  voiceLength int NOT NULL DEFAULT 0,
  isofflineenable int NOT NULL DEFAULT 0,
  offlinechannel varchar(1000) NOT NULL DEFAULT '',
  isemailalarm int NOT NULL DEFAULT 0,
  ismessagealarm int NOT NULL DEFAULT 0,
  restartnum int NOT NULL DEFAULT 0,
  interva int NOT NULL DEFAULT 0,
  emailaddress varchar(200) NOT NULL DEFAULT '',
  phone varchar(50) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tbl_emailsetting (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  logname varchar(50) NOT NULL DEFAULT '',
  status int NOT NULL DEFAULT 0,
  password varchar(100) NOT NULL DEFAULT '',
  emailadress varchar(200) NOT NULL DEFAULT '',
  reciveserver varchar(100) NOT NULL DEFAULT '',
  sendserver varchar(100) NOT NULL DEFAULT ''
) DEFAULT CHARSET=latin1;

-- 待发送邮件
CREATE TABLE IF NOT EXISTS tbl_emaillist (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  enterid int NOT NULL DEFAULT 0,
  subject varchar(200) NOT NULL DEFAULT '',
  sendman varchar(200) NOT NULL DEFAULT '',
  sendadress varchar(200) NOT NULL DEFAULT '',
  reciveman varchar(200) NOT NULL DEFAULT '',
  reciveadress varchar(200) NOT NULL DEFAULT '',
  ccman varchar(200) NOT NULL DEFAULT '',
  content text,
  filename varchar(200) NOT NULL DEFAULT '',
  filename1 varchar(200) NOT NULL DEFAULT '',
  logdate datetime NULL,
  emailtype int NOT NULL DEFAULT 0,
  isread int NOT NULL DEFAULT 0,
  mark int NOT NULL DEFAULT 0,
  sendstate int NOT NULL DEFAULT 0,
  sendtime datetime NULL
) DEFAULT CHARSET=latin1;

-- 自动外呼与接口数据（AutoRepairDataTable检查的表）
CREATE TABLE IF NOT EXISTS tbl_autodialtask (id int NOT NULL AUTO_INCREMENT PRIMARY KEY) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tbl_autodialtaskdetail (id int NOT NULL AUTO_INCREMENT PRIMARY KEY) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tbl_autodialuser (id int NOT NULL AUTO_INCREMENT PRIMARY KEY) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tbl_autodialkey (id int NOT NULL AUTO_INCREMENT PRIMARY KEY) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tbl_apidata (id int NOT NULL AUTO_INCREMENT PRIMARY KEY) DEFAULT CHARSET=latin1;
