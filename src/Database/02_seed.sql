-- Rows a first start needs. Re-running is safe (fixed keys, INSERT IGNORE).

INSERT IGNORE INTO `rxmes`.`BASE_Users` (`UserID`, `LoginID`, `UserName`, `CompCode`, `PlantCode`, `IsUse`) VALUES
  (1, 'admin', '관리자', '1000', '10', 1),
  (2, 'guest', '손님', '1000', '10', 1);

INSERT IGNORE INTO `rxmes`.`BASE_Role` (`RoleID`, `RoleName`, `Remark`) VALUES
  (1, '관리자', '모든 메뉴');

-- admin has the role; guest has none, so USP_AUTH_CHECK_V2 returns no rows for guest.
INSERT IGNORE INTO `rxmes`.`BASE_UserRole` (`UserID`, `RoleID`) VALUES (1, 1);

INSERT IGNORE INTO `rxmes`.`BASE_ProgramMenu` (`MenuCode`, `MenuParentCode`, `MenuName`, `ContentURI`) VALUES
  ('BS', NULL, '기준정보', NULL),
  ('BS010', 'BS', '거래처 조회', '/CustomerSearch'),
  ('BS020', 'BS', '품목 조회', '/SearchPopup'),
  ('DEV', NULL, '개발', NULL),
  ('DEV021', 'DEV', '필드셋 편집', '/dev/2024.01/d021');

INSERT IGNORE INTO `rxmes`.`BASE_MenuRight` (`RoleID`, `MenuCode`, `IsView`, `IsAdd`, `IsEdit`, `IsSave`, `IsRemove`) VALUES
  (1, 'BS010', 1, 1, 1, 1, 1),
  (1, 'BS020', 1, 1, 1, 1, 1),
  (1, 'DEV021', 1, 1, 1, 1, 1);

INSERT IGNORE INTO `rxmes`.`BS_Customer` (`CustID`, `CustCode`, `CustCodeName`) VALUES
  (1, 'C0001', '한빛산업'),
  (2, 'C0002', '대성정밀'),
  (3, 'C0003', '세진물산'),
  (4, 'C0004', '우림테크'),
  (5, 'C0005', '미래상사');

INSERT IGNORE INTO `rxmes`.`BS_GroupCodeItem` (`CodeID`, `GroupCode`, `CodeValue`, `CodeName`, `CompCode`, `PlantCode`, `IsUse`, `IsRemove`) VALUES
  (1, 'ITEM_TYPE', 'FG', '제품', '1000', '10', 1, 0),
  (2, 'ITEM_TYPE', 'SM', '반제품', '1000', '10', 1, 0),
  (3, 'ITEM_TYPE', 'RM', '원자재', '1000', '10', 1, 0),
  (4, 'UNIT', 'EA', '개', '1000', '10', 1, 0),
  (5, 'UNIT', 'KG', '킬로그램', '1000', '10', 1, 0),
  (6, 'UNIT', 'BOX', '박스', '1000', '10', 1, 0);

INSERT IGNORE INTO `rxmes`.`MM_ItemMaster` (`ItemID`, `ItemCode`, `ItemName`, `ItemSpec`, `ItemType`, `ItemUnit`, `ItemAttr01`, `ItemSePrice`, `IsUse`, `IsRemove`) VALUES
  (1, 'FG-1001', '볼트 M6', 'M6x20', 'FG', 'EA', 'Bolt M6', 120, 1, 0),
  (2, 'FG-1002', '볼트 M8', 'M8x25', 'FG', 'EA', 'Bolt M8', 150, 1, 0),
  (3, 'SM-2001', '너트 가공품', 'M6', 'SM', 'EA', 'Nut blank', 60, 1, 0),
  (4, 'RM-3001', '철판 2T', '1219x2438', 'RM', 'KG', 'Steel plate', 1800, 1, 0),
  (5, 'RM-3002', '포장 박스', '400x300x200', 'RM', 'BOX', 'Box', 900, 1, 0),
  (6, 'RM-3003', '구형 철판', '1T', 'RM', 'KG', 'Old plate', 1500, 0, 1);

INSERT IGNORE INTO `rxmes`.`ST_ItemStockTotal` (`ItemID`, `Qty`) VALUES (1, 500), (2, 320), (4, 1250);

INSERT IGNORE INTO `system`.`EntityFieldMaster` (`EmID`, `Name`, `EntityModelName`, `EntityModelFullName`, `Remark`, `OptionData`) VALUES
  (1, 'ItemMaster.Search', 'ItemMaster', 'RxMES.Core.Model.MM.ItemMaster', '품목 검색 열', '{}');

INSERT IGNORE INTO `system`.`EntityFieldDetail` (`EdID`, `EmID`, `FieldIndex`, `FieldName`, `FieldType`, `ColumnName`, `Gc_Width`, `Gc_Type`, `Gc_Align`, `OptionData`) VALUES
  (1, 1, 1, 'ItemCode', 'System.String', '품번', 120, 'Text', 'Left', '{}'),
  (2, 1, 2, 'ItemName', 'System.String', '품명', 250, 'Text', 'Left', '{}'),
  (3, 1, 3, 'ItemSpec', 'System.String', '규격', 150, 'Text', 'Left', '{}');
