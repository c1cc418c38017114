-- The main program's database (run into database sytemex; see README).
create table sql_backup_sync_t (
  id int identity(1,1) primary key,
  workname nvarchar(255) not null,
  backup_dbs nvarchar(4000),
  work_type nvarchar(50),
  remoteip nvarchar(50),
  remote_tmp nvarchar(1000),
  local_tmp nvarchar(1000),
  work_memo nvarchar(1000),
  create_user nvarchar(50),
  create_time datetime default getdate(),
  backup_type nvarchar(50),
  backup_time nvarchar(50),
  work_start nvarchar(50),
  xx1 nvarchar(255),
  xx2 nvarchar(255),
  xx3 nvarchar(255),
  xx4 nvarchar(255)
)
GO
create table ServerT (
  id int primary key,
  serverip nvarchar(50) not null,
  port nvarchar(10),
  role nvarchar(20)
)
GO
create table Port_Tran_Info (
  id int identity(1,1) primary key,
  serverip nvarchar(50),
  port_user_name nvarchar(255),
  path nvarchar(1000),
  username nvarchar(255),
  psw nvarchar(255),
  tran_type nvarchar(20)
)
GO
create table bj_table (
  id int identity(1,1) primary key,
  mobile nvarchar(20)
)
GO
create table sys_table (
  id int identity(1,1) primary key,
  bj_content nvarchar(1000)
)
GO
insert into sys_table(bj_content) values('')
GO
create table user_table (
  id int identity(1,1) primary key,
  username nvarchar(50) not null,
  psw nvarchar(50) not null
)
GO
insert into user_table(username, psw) values('admin', 'admin')
GO
create table log_table (
  id int identity(1,1) primary key,
  log_type nvarchar(50),
  log_text nvarchar(4000),
  m_date datetime default getdate()
)
GO
