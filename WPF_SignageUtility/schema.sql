-- MariaDB tables of the Digital Signage Station, its watchdog and their tools: only the columns
-- the code reads or writes. The code names some tables in mixed case (c_Group, c_Bookmark), so
-- the server must run with lower_case_table_names=1, as it does on Windows.

CREATE TABLE IF NOT EXISTS c_uuid (
  UUID VARCHAR(64) NOT NULL,
  PRIMARY KEY (UUID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- One row per DefaultType ('Device', 'Group', 'Bookmark', 'Mail', 'Signage', 'MutiLang') and
-- profile. Mail keeps the SMTP host in AliasName; MutiLang keeps the language file's base name.
CREATE TABLE IF NOT EXISTS c_defaultsetting (
  DefaultType         VARCHAR(32)   NOT NULL,
  UUID                VARCHAR(64)   NOT NULL,
  AliasName           VARCHAR(255)  NULL,
  IP                  VARCHAR(64)   NULL,
  Port                VARCHAR(16)   NULL,
  Account             VARCHAR(255)  NULL,
  Password            VARCHAR(255)  NULL,
  GroupName           VARCHAR(255)  NULL,
  GroupDescription    VARCHAR(255)  NULL,
  BookmarkName        VARCHAR(255)  NULL,
  BookmarkDescription VARCHAR(255)  NULL,
  TaskName            VARCHAR(255)  NULL,
  WorkingFlow         VARCHAR(1024) NULL,
  MailSSL             VARCHAR(1)    NULL,
  PRIMARY KEY (DefaultType, UUID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS c_device (
  DeviceID    INT          NOT NULL AUTO_INCREMENT,
  AliasName   VARCHAR(255) NOT NULL,
  IP          VARCHAR(64)  NULL,
  Port        VARCHAR(16)  NULL,
  Account     VARCHAR(255) NULL,
  Password    VARCHAR(255) NULL,
  Description VARCHAR(255) NULL,
  PRIMARY KEY (DeviceID),
  UNIQUE KEY (AliasName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The screens' "Subgroup".
CREATE TABLE IF NOT EXISTS c_group (
  GroupID     INT          NOT NULL AUTO_INCREMENT,
  GroupName   VARCHAR(255) NOT NULL,
  Description VARCHAR(255) NULL,
  PRIMARY KEY (GroupID),
  UNIQUE KEY (GroupName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The screens' "Group".
CREATE TABLE IF NOT EXISTS c_bookmark (
  BookmarkID   INT          NOT NULL AUTO_INCREMENT,
  BookmarkName VARCHAR(255) NOT NULL,
  Description  VARCHAR(255) NULL,
  PRIMARY KEY (BookmarkID),
  UNIQUE KEY (BookmarkName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS l_dev_group (
  DeviceID INT NOT NULL,
  GroupID  INT NOT NULL,
  PRIMARY KEY (DeviceID, GroupID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS l_group_bookmark (
  GroupID    INT NOT NULL,
  BookmarkID INT NOT NULL,
  PRIMARY KEY (GroupID, BookmarkID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS r_task (
  TaskID      VARCHAR(64)  NOT NULL,
  UUID        VARCHAR(64)  NOT NULL,
  TaskName    VARCHAR(255) NULL,
  Layout      VARCHAR(8)   NULL,
  ExecuteTime DATETIME     NOT NULL,
  Status      VARCHAR(255) NULL,
  Active      TINYINT      NOT NULL DEFAULT 1,
  UpdateTime  TIMESTAMP    NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
  PRIMARY KEY (TaskID, UUID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS l_task_bookmark (
  TaskID     VARCHAR(64) NOT NULL,
  BookmarkID INT         NOT NULL,
  UUID       VARCHAR(64) NOT NULL,
  PRIMARY KEY (TaskID, UUID, BookmarkID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS l_task_channel (
  TaskID    VARCHAR(64)   NOT NULL,
  UUID      VARCHAR(64)   NOT NULL,
  Channel   INT           NOT NULL,
  Sequence  INT           NOT NULL,
  FileName  VARCHAR(1024) NOT NULL,
  DwellTime INT           NULL,
  PRIMARY KEY (TaskID, UUID, Channel, Sequence)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS l_task_ip_dev (
  TaskID    VARCHAR(64)  NOT NULL,
  UUID      VARCHAR(64)  NOT NULL,
  AliasName VARCHAR(255) NULL,
  IP        VARCHAR(64)  NOT NULL,
  StartTime DATETIME     NOT NULL,
  EndTime   DATETIME     NULL,
  PRIMARY KEY (TaskID, UUID, IP, StartTime)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- History: no unique key, so every step adds a row. IP is empty for the task-wide steps.
CREATE TABLE IF NOT EXISTS h_taskresult (
  TaskID      VARCHAR(64)  NOT NULL,
  UUID        VARCHAR(64)  NOT NULL,
  IP          VARCHAR(64)  NOT NULL DEFAULT '',
  Status      VARCHAR(255) NOT NULL,
  ExecuteTime DATETIME     NULL,
  StartTime   DATETIME     NULL,
  EndTime     DATETIME     NULL,
  `TimeStamp` TIME         NULL,
  Remark      TEXT         NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS c_mailgroup (
  Name VARCHAR(255) NULL,
  Mail VARCHAR(255) NOT NULL,
  UUID VARCHAR(64)  NOT NULL,
  PRIMARY KEY (Mail, UUID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
