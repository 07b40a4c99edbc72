CREATE TABLE test1 (h1 nvarchar(50));
