-- 卫星资料表：列序即 DatabaseManager.ImportSatellite 按位置写入的顺序
CREATE TABLE TB_SatInfo (
    SatID      TEXT PRIMARY KEY,
    SatType    INTEGER,
    SatName    TEXT,
    Nation     TEXT,
    LanuchTime DATETIME,
    TleLine1   TEXT,
    TleLine2   TEXT,
    Remark     TEXT
);
