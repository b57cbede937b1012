-- Schema of the program's databases (MariaDB / MySQL). Re-running is safe.
-- `system`: grid field sets (EntityFieldMaster / EntityFieldDetail); `rxmes`: the application tables.

CREATE DATABASE IF NOT EXISTS `system` DEFAULT CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS `rxmes` DEFAULT CHARACTER SET utf8mb4;

CREATE TABLE IF NOT EXISTS `system`.`EntityFieldMaster` (
  `EmID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Name` VARCHAR(200),
  `EntityModelName` VARCHAR(200),
  `EntityModelFullName` VARCHAR(500),
  `RowRenderTemplate` TEXT,
  `Remark` VARCHAR(500),
  `OptionData` TEXT,
  KEY `IX_EntityFieldMaster_Name` (`Name`)
);

CREATE TABLE IF NOT EXISTS `system`.`EntityFieldDetail` (
  `EdID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `EmID` BIGINT NOT NULL,
  `FieldIndex` INT NOT NULL DEFAULT 0,
  `FieldName` VARCHAR(200),
  `FieldType` VARCHAR(200),
  `FieldControlType` VARCHAR(50),
  `ColumnName` VARCHAR(200),
  `DisplayColumnName` VARCHAR(200),
  `UseColumnName` TINYINT(1) NOT NULL DEFAULT 0,
  `ColumnGroup` VARCHAR(200),
  `IsGroupColumn` TINYINT(1) NOT NULL DEFAULT 0,
  `Gc_Width` INT NOT NULL DEFAULT 0,
  `Gc_MinWidth` INT NOT NULL DEFAULT 0,
  `Gc_MaxWidth` INT NOT NULL DEFAULT 0,
  `Gc_Type` VARCHAR(50),
  `Gc_Align` VARCHAR(20),
  `Gc_DataFormat` VARCHAR(100),
  `Gc_Mask` VARCHAR(100),
  `Gc_Background` VARCHAR(100),
  `Gc_Foreground` VARCHAR(100),
  `Gc_Hide` TINYINT(1) NOT NULL DEFAULT 0,
  `Gc_ReadOnly` TINYINT(1) NOT NULL DEFAULT 0,
  `Gc_Fix` TINYINT(1) NOT NULL DEFAULT 0,
  `Gc_Code_IsCodeBind` TINYINT(1) NOT NULL DEFAULT 0,
  `Gc_Code_Value` VARCHAR(100),
  `Gc_Group_Type` VARCHAR(50),
  `Class` VARCHAR(200),
  `HeaderClass` VARCHAR(200),
  `Flex` VARCHAR(20),
  `DisplayContent` TEXT,
  `SumFunctionType` VARCHAR(20),
  `SumFunctionFields` VARCHAR(500),
  `SumText` VARCHAR(100),
  `SubSumText` VARCHAR(100),
  `TotalSumText` VARCHAR(100),
  `TargetModelField` VARCHAR(200),
  `TargetValueField` VARCHAR(200),
  `TargetDisplayField` VARCHAR(200),
  `SearchPopupType` VARCHAR(50),
  `DecimalLength` INT NOT NULL DEFAULT 0,
  `IsArrows` TINYINT(1) NOT NULL DEFAULT 0,
  `IsCellMergingEnabled` TINYINT(1) NOT NULL DEFAULT 0,
  `Remark` VARCHAR(500),
  `OptionData` TEXT,
  KEY `IX_EntityFieldDetail_EmID` (`EmID`)
);

CREATE TABLE IF NOT EXISTS `rxmes`.`BASE_Users` (
  `UserID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `LoginID` VARCHAR(50) NOT NULL,
  `UserName` VARCHAR(100),
  `CompCode` VARCHAR(10),
  `PlantCode` VARCHAR(10),
  `IsUse` TINYINT(1) NOT NULL DEFAULT 1,
  UNIQUE KEY `UX_BASE_Users_LoginID` (`LoginID`)
);

CREATE TABLE IF NOT EXISTS `rxmes`.`BASE_Role` (
  `RoleID` INT NOT NULL PRIMARY KEY,
  `RoleName` VARCHAR(100),
  `Remark` VARCHAR(500)
);

CREATE TABLE IF NOT EXISTS `rxmes`.`BASE_UserRole` (
  `UserID` INT NOT NULL,
  `RoleID` INT NOT NULL,
  PRIMARY KEY (`UserID`, `RoleID`)
);

CREATE TABLE IF NOT EXISTS `rxmes`.`BASE_ProgramMenu` (
  `MenuCode` VARCHAR(50) NOT NULL PRIMARY KEY,
  `MenuParentCode` VARCHAR(50),
  `MenuName` VARCHAR(100),
  `ContentURI` VARCHAR(500)
);

-- Menu rights of a role: IsView decides whether USP_AUTH_CHECK_V2 returns the menu; the rest are the page's button rights.
CREATE TABLE IF NOT EXISTS `rxmes`.`BASE_MenuRight` (
  `RoleID` INT NOT NULL,
  `MenuCode` VARCHAR(50) NOT NULL,
  `IsView` TINYINT(1) NOT NULL DEFAULT 1,
  `IsAdd` TINYINT(1) NOT NULL DEFAULT 0,
  `IsEdit` TINYINT(1) NOT NULL DEFAULT 0,
  `IsSave` TINYINT(1) NOT NULL DEFAULT 0,
  `IsRemove` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`RoleID`, `MenuCode`)
);

CREATE TABLE IF NOT EXISTS `rxmes`.`BASE_EventLog` (
  `EventLogID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `EventType` VARCHAR(20),
  `EventCode` VARCHAR(50),
  `Message` VARCHAR(1000),
  `UserID` INT,
  `UserName` VARCHAR(100),
  `Url` VARCHAR(500),
  `CreateDate` DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS `rxmes`.`BASE_ErrorLog` (
  `ErrorLogID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `UserID` INT,
  `Message` TEXT,
  `StackTrace` TEXT,
  `CreateDate` DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS `rxmes`.`BS_Customer` (
  `CustID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `CustCode` VARCHAR(50),
  `CustCodeName` VARCHAR(200)
);

CREATE TABLE IF NOT EXISTS `rxmes`.`BS_GroupCodeItem` (
  `CodeID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `GroupCode` VARCHAR(50) NOT NULL,
  `CodeValue` VARCHAR(100),
  `CodeName` VARCHAR(200),
  `CompCode` VARCHAR(10),
  `PlantCode` VARCHAR(10),
  `IsUse` TINYINT(1) NOT NULL DEFAULT 1,
  `IsRemove` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `rxmes`.`BS_FileUploadManager` (
  `FumID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `PageNo` VARCHAR(50),
  `TargetID` BIGINT NOT NULL DEFAULT 0,
  `Name` VARCHAR(260),
  `Size` BIGINT NOT NULL DEFAULT 0,
  `ServerFileName` VARCHAR(260),
  `ContentType` VARCHAR(200),
  `IsCompleted` TINYINT(1) NOT NULL DEFAULT 0,
  `FumAttr01` VARCHAR(200),
  `FumAttr02` VARCHAR(200),
  `FumAttr03` VARCHAR(200),
  `Remark` VARCHAR(500),
  `CreateDate` DATETIME,
  `UpdateDate` DATETIME,
  `IsRemove` TINYINT(1) NOT NULL DEFAULT 0,
  `IsUse` TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS `rxmes`.`MM_ItemMaster` (
  `ItemID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `ItemCode` VARCHAR(50),
  `ItemName` VARCHAR(200),
  `ItemSpec` VARCHAR(200),
  `ItemType` VARCHAR(20),
  `ItemUnit` VARCHAR(20),
  `ItemAttr01` VARCHAR(200),
  `ItemSePrice` DECIMAL(18,4) NOT NULL DEFAULT 0,
  `IsUse` TINYINT(1),
  `IsRemove` TINYINT(1) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `rxmes`.`ST_ItemStockTotal` (
  `ItemID` INT NOT NULL PRIMARY KEY,
  `Qty` DECIMAL(18,4) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS `rxmes`.`PM_Equipment` (
  `EquipID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `EquipName` VARCHAR(200)
);

CREATE TABLE IF NOT EXISTS `rxmes`.`SD_ProjectMaster` (
  `ProjectID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE IF NOT EXISTS `rxmes`.`SD_ProjectTodo` (
  `ID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Title` VARCHAR(200),
  `Tags` VARCHAR(200),
  `FrDate` DATETIME,
  `ToDate` DATETIME
);

-- The menu right of a user (BasePageProcess): one row per role of the user that may view the menu, none when the user may not.
-- p_CompCode / p_PlantCode narrow to the user's company / plant when given (NULL = any).
DROP PROCEDURE IF EXISTS `rxmes`.`USP_AUTH_CHECK_V2`;
CREATE PROCEDURE `rxmes`.`USP_AUTH_CHECK_V2` (IN p_UserID INT, IN p_MenuCode VARCHAR(50), IN p_CompCode VARCHAR(10), IN p_PlantCode VARCHAR(10))
  SELECT r.`RoleID`, r.`RoleName`, r.`Remark`, m.`ContentURI`, m.`MenuParentCode`, m.`MenuCode`, m.`MenuName`,
         mr.`IsAdd`, mr.`IsEdit`, mr.`IsSave`, mr.`IsRemove`
    FROM `rxmes`.`BASE_Users` u
    JOIN `rxmes`.`BASE_UserRole` ur ON ur.`UserID` = u.`UserID`
    JOIN `rxmes`.`BASE_Role` r ON r.`RoleID` = ur.`RoleID`
    JOIN `rxmes`.`BASE_MenuRight` mr ON mr.`RoleID` = r.`RoleID` AND mr.`IsView` = 1
    JOIN `rxmes`.`BASE_ProgramMenu` m ON m.`MenuCode` = mr.`MenuCode`
   WHERE u.`UserID` = p_UserID AND u.`IsUse` = 1 AND m.`MenuCode` = p_MenuCode
     AND (p_CompCode IS NULL OR u.`CompCode` = p_CompCode)
     AND (p_PlantCode IS NULL OR u.`PlantCode` = p_PlantCode);

-- The application's login (connection string: Server=127.0.0.1;Port=3306;Database=rxmes;User=rxmes;Password=rxmes).
CREATE USER IF NOT EXISTS 'rxmes'@'localhost' IDENTIFIED BY 'rxmes';
CREATE USER IF NOT EXISTS 'rxmes'@'%' IDENTIFIED BY 'rxmes';
GRANT ALL PRIVILEGES ON `rxmes`.* TO 'rxmes'@'localhost', 'rxmes'@'%';
GRANT ALL PRIVILEGES ON `system`.* TO 'rxmes'@'localhost', 'rxmes'@'%';
