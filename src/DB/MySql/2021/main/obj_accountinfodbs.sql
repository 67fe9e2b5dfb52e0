;
CREATE TABLE accountinfodbs (AccountID INT, Year INT, Selected TINYINT, DBName VARCHAR(100), PRIMARY KEY (AccountID, Year));
