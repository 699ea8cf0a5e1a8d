-- Schema of the database q: the repository tables that the assembly Core reads and writes.
-- Run on SQL Server inside the database q, or here on the stand-in: mono example/Host/bin/Debug/net48/Host.exe -f sql/q.sql
CREATE SCHEMA Repository;
CREATE SCHEMA Deduplication;
CREATE SCHEMA temp;

CREATE TABLE q.Repository.Configuration
(
	[Item]		NVARCHAR(450) NOT NULL,
	[Value]		NVARCHAR(MAX)
);

CREATE TABLE q.Repository.Rules
(
	Code			NVARCHAR(450) NOT NULL PRIMARY KEY,
	RuleEvent		NVARCHAR(100),
	RuleCondition	NVARCHAR(MAX),
	RuleAction		NVARCHAR(MAX),
	Category		NVARCHAR(450),
	Status			NVARCHAR(100),
	Created			DATETIME NOT NULL DEFAULT GETDATE(),
	Updated			DATETIME NOT NULL DEFAULT GETDATE(),
	[Table]			NVARCHAR(450),
	Invalid			INT,
	Valid			INT,
	Indicator		REAL,
	Importance		INT NOT NULL DEFAULT 1
);

CREATE TABLE q.Repository.RulesTrend
(
	Code		NVARCHAR(450) NOT NULL,
	[Date]		DATETIME NOT NULL DEFAULT GETDATE(),
	Invalid		INT,
	Valid		INT,
	Indicator	REAL,
	[Group]		NVARCHAR(450)
);

CREATE TABLE q.Repository.RulesLog
(
	Code		NVARCHAR(450) NOT NULL,
	Invalid		BIT NOT NULL,
	[Date]		DATETIME NOT NULL DEFAULT GETDATE()
);

-- Stored partitioners and detectors; read by position: Name, TypeData, Type, Data, Assembly
CREATE TABLE q.Repository.Deduplication
(
	[Name]		NVARCHAR(450) NOT NULL,
	[TypeData]	NVARCHAR(100) NOT NULL,
	[Type]		NVARCHAR(450) NOT NULL,
	[Data]		VARBINARY(MAX),
	[Assembly]	NVARCHAR(450) NOT NULL
);

-- Stored predictors; read by position: Name, Type, Data, Assembly, Fields, FieldClass
CREATE TABLE q.Repository.Predictor
(
	[Name]		NVARCHAR(450) NOT NULL,
	[Type]		NVARCHAR(450) NOT NULL,
	[Data]		VARBINARY(MAX),
	[Assembly]	NVARCHAR(450) NOT NULL,
	[Fields]	NVARCHAR(MAX),
	[FieldClass]	NVARCHAR(450)
);

-- Dictionaries for standardising: a Value stands for its StandardValue; Mode is the entity or '.Regex'
CREATE TABLE q.Repository.stdNamedEntity
(
	[Value]			NVARCHAR(450) NOT NULL,
	StandardValue	NVARCHAR(450),
	Mode			NVARCHAR(450)
);

CREATE TABLE q.Repository.stdStopwords
(
	[Value]			NVARCHAR(450) NOT NULL,
	StandardValue	NVARCHAR(450),
	Mode			NVARCHAR(450)
);

-- Locations of zip codes
CREATE TABLE q.Repository.sysGeoData
(
	Country		NVARCHAR(10) NOT NULL,
	ZipCode		NVARCHAR(20) NOT NULL,
	Lattitude	FLOAT NOT NULL,
	Longitude	FLOAT NOT NULL
);
