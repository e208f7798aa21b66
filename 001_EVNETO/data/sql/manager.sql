-- Manager DB (IJE_Manager.sqlite3): the attributes that symbols carry, per symbol kind.
-- A kind column holds System (mandatory), OptionCheck (optional, pre-checked), Option (optional) or NULL (not offered).
CREATE TABLE M_Symbol (Tag TEXT, Prompt TEXT, Layer TEXT, Style TEXT, SortOrder INTEGER,
  Circuit TEXT, Coil TEXT, Setten TEXT, MS TEXT, Tanshi TEXT, Connector TEXT, Watari TEXT, Twist TEXT, Shield TEXT,
  Device TEXT, Duct TEXT, Rail TEXT, CableShape TEXT);
INSERT INTO M_Symbol VALUES ('TAG', '器具番号', '0', 'Standard', 1, 'System', 'System', 'System', 'System', 'System', 'System', NULL, NULL, 'System', 'System', 'System', 'System', 'System');
INSERT INTO M_Symbol VALUES ('LOCATION', 'ロケーション', '0', 'Standard', 2, 'System', 'System', 'System', 'System', 'System', 'System', NULL, NULL, NULL, 'System', 'System', 'System', 'System');
INSERT INTO M_Symbol VALUES ('MAKER', '製造元', '0', 'Standard', 3, 'OptionCheck', 'OptionCheck', NULL, NULL, 'OptionCheck', 'OptionCheck', NULL, NULL, NULL, 'OptionCheck', 'OptionCheck', 'OptionCheck', 'OptionCheck');
INSERT INTO M_Symbol VALUES ('CATALOGNO', '型番', '0', 'Standard', 4, 'OptionCheck', 'OptionCheck', NULL, NULL, 'OptionCheck', 'OptionCheck', NULL, NULL, NULL, 'OptionCheck', 'OptionCheck', 'OptionCheck', 'OptionCheck');
INSERT INTO M_Symbol VALUES ('FAMILY', '文字記号', '0', 'Standard', 5, 'Option', 'Option', 'Option', 'Option', 'Option', 'Option', NULL, NULL, NULL, 'Option', NULL, NULL, NULL);
INSERT INTO M_Symbol VALUES ('MODEL', '型式', '0', 'Standard', 6, 'Option', 'Option', 'Option', 'Option', NULL, NULL, NULL, NULL, NULL, 'Option', NULL, NULL, NULL);
INSERT INTO M_Symbol VALUES ('SPEC', '定格', '0', 'Standard', 7, 'Option', 'Option', NULL, NULL, NULL, NULL, NULL, NULL, NULL, 'Option', NULL, NULL, NULL);
INSERT INTO M_Symbol VALUES ('CONTACT', '接点情報', '0', 'Standard', 8, NULL, NULL, 'System', 'System', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);
INSERT INTO M_Symbol VALUES ('TERMINAL01', '端子番号01', '0', 'Standard', 9, 'OptionCheck', 'OptionCheck', 'OptionCheck', 'OptionCheck', 'System', 'OptionCheck', NULL, NULL, NULL, NULL, NULL, NULL, NULL);
INSERT INTO M_Symbol VALUES ('TERMINAL02', '端子番号02', '0', 'Standard', 10, 'Option', 'OptionCheck', 'OptionCheck', 'OptionCheck', NULL, 'Option', NULL, NULL, NULL, NULL, NULL, NULL, NULL);
INSERT INTO M_Symbol VALUES ('XREF', '相互参照', '0', 'Standard', 11, NULL, 'Option', 'Option', 'Option', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);
INSERT INTO M_Symbol VALUES ('SIGNALCODE', '信号名', '0', 'Standard', 12, NULL, NULL, NULL, NULL, NULL, NULL, 'System', NULL, NULL, NULL, NULL, NULL, NULL);
INSERT INTO M_Symbol VALUES ('DESCRIPTION', '説明', '0', 'Standard', 13, 'Option', 'Option', 'Option', 'Option', 'Option', 'Option', 'Option', 'Option', 'Option', 'Option', 'Option', 'Option', 'Option');
