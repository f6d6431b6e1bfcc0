-- printscout.sdf as installed: the tables that exist before the configurator's DatabaseUpdater
-- runs its first step (11.2.15); the updater adds the other tables and columns.
-- Written as the SQL CE stand-in (stubs/SqlServerCe) stores SQL CE tables in SQLite: IDENTITY
-- columns as INTEGER PRIMARY KEY AUTOINCREMENT, text columns compared without case (COLLATE
-- NOCASE), bit/datetime/int/nvarchar kept as the declared types, so they read back as
-- bool/DateTime/int/string. Built into install/ by the MakeDatabase target of PrintScoutClient.csproj.
CREATE TABLE configurations (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    parameter_name nvarchar(100) COLLATE NOCASE NOT NULL,
    parameter_value nvarchar(4000) COLLATE NOCASE
);
CREATE TABLE templates (
    id int NOT NULL PRIMARY KEY,
    marked_for_deletion bit NOT NULL DEFAULT 0
);
CREATE TABLE equipments (
    id int NOT NULL PRIMARY KEY,
    ip_address nvarchar(100) COLLATE NOCASE,
    id_template int,
    last_time_collect datetime,
    marked_for_deletion bit NOT NULL DEFAULT 0
);
CREATE TABLE queries (
    id int NOT NULL PRIMARY KEY,
    id_template int,
    question nvarchar(100) COLLATE NOCASE,
    marked_for_deletion bit NOT NULL DEFAULT 0
);
CREATE TABLE queries_results (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    creation_date datetime,
    response nvarchar(200) COLLATE NOCASE,
    notes nvarchar(200) COLLATE NOCASE,
    successfull bit,
    id_equipment int,
    id_query int
);
CREATE TABLE logs (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    code int,
    creation_date datetime,
    notes nvarchar(4000) COLLATE NOCASE
);
