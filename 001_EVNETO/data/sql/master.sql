-- Master DB: standards, families, drawing kinds, comments, wire styles and attribute sets.
CREATE TABLE M_StandardList (StandardName TEXT NOT NULL, PRIMARY KEY (StandardName));
CREATE TABLE M_FamilyList (Family TEXT NOT NULL, FamilyName TEXT, Standard TEXT NOT NULL, PRIMARY KEY (Standard, Family));
CREATE TABLE M_DrawingKindList (KindID INTEGER PRIMARY KEY AUTOINCREMENT, DrawingKind TEXT);
CREATE TABLE M_CommentList (CommentID INTEGER PRIMARY KEY AUTOINCREMENT, Comment TEXT);
CREATE TABLE M_WireStyleList (WireName TEXT NOT NULL, Color TEXT, Kind TEXT, Width TEXT, Desc TEXT, PRIMARY KEY (WireName));
CREATE TABLE M_Attribute (InfoID INTEGER NOT NULL, BaseID INTEGER NOT NULL, Category TEXT, InfoName TEXT,
  Info_1 TEXT, Info_2 TEXT, Info_3 TEXT, Info_4 TEXT, Info_5 TEXT, Info_6 TEXT, Info_7 TEXT, Info_8 TEXT, Info_9 TEXT, Info_10 TEXT,
  Info_11 TEXT, Info_12 TEXT, Info_13 TEXT, Info_14 TEXT, Info_15 TEXT, Info_16 TEXT, Info_17 TEXT, Info_18 TEXT, Info_19 TEXT, Info_20 TEXT,
  Info_21 TEXT, Info_22 TEXT, Info_23 TEXT, Info_24 TEXT, Info_25 TEXT, Info_26 TEXT, Info_27 TEXT, Info_28 TEXT, Info_29 TEXT, Info_30 TEXT,
  Info_31 TEXT, Info_32 TEXT, Info_33 TEXT, Info_34 TEXT, Info_35 TEXT, Info_36 TEXT, Info_37 TEXT, Info_38 TEXT, Info_39 TEXT, Info_40 TEXT,
  Info_41 TEXT, Info_42 TEXT, Info_43 TEXT, Info_44 TEXT, Info_45 TEXT, Info_46 TEXT, Info_47 TEXT, Info_48 TEXT, Info_49 TEXT, Info_50 TEXT);
INSERT INTO M_StandardList VALUES ('JIS');
INSERT INTO M_FamilyList VALUES ('CR', 'リレー', 'JIS');
INSERT INTO M_FamilyList VALUES ('MC', '電磁接触器', 'JIS');
INSERT INTO M_DrawingKindList (KindID, DrawingKind) VALUES (1, '回路図');
INSERT INTO M_DrawingKindList (KindID, DrawingKind) VALUES (2, '配置図');
INSERT INTO M_WireStyleList VALUES ('IV1.25', 'Red', 'IV', '1.25', '制御線');
-- One base set (Tag and Prompt rows sharing BaseID = InfoID), with its PROJECT and PAGE definitions.
INSERT INTO M_Attribute (InfoID, BaseID, Category, InfoName, Info_1, Info_2, Info_3) VALUES (1, 1, 'Tag', '標準', 'CUSTOMER', 'DRAWER', 'CHECKER');
INSERT INTO M_Attribute (InfoID, BaseID, Category, InfoName, Info_1, Info_2, Info_3) VALUES (2, 1, 'Prompt', '標準', '顧客名', '作成者', '確認者');
INSERT INTO M_Attribute (InfoID, BaseID, Category, InfoName, Info_1, Info_2, Info_3) VALUES (3, 1, 'PROJECT', '標準プロジェクト', '顧客', '', '');
INSERT INTO M_Attribute (InfoID, BaseID, Category, InfoName, Info_1, Info_2, Info_3) VALUES (4, 1, 'PAGE', '標準ページ', '', '作成者', '確認者');
