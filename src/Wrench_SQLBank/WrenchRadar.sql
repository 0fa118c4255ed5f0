-- The Radar's own tables on Microsoft SQL Server, with their seed rows.
CREATE TABLE RADAR_ACTIVITIES (
    ACTIVITY_ID INT NOT NULL PRIMARY KEY,
    ACTIVITY_NAME VARCHAR(100) NOT NULL,
    ACTIVITY_TYPE INT NULL,
    ACTIVITY_MODE INT NULL,
    IS_ACTIVE INT NOT NULL DEFAULT 0,
    PROCESS_INTERVAL INT NOT NULL DEFAULT 60,
    IS_APPLICABLE_IN_AZURE INT NOT NULL DEFAULT 0,
    DB_SECURITY_LEVEL INT NOT NULL DEFAULT 0,
    PROCESS_DUE_DATE DATETIME NULL,
    PROCESS_START_TIME DATETIME NULL,
    EMAIL_ID VARCHAR(256) NULL,
    LAST_PROCESSED_ON DATETIME NULL
);

CREATE TABLE RADAR_ACTIVITY_PROCESS (
    RADAR_PROCESS_ID INT NOT NULL PRIMARY KEY,
    ACTIVITY_ID INT NOT NULL,
    PROCESS_START DATETIME NULL,
    PROCESS_END DATETIME NULL,
    PROCESS_STATUS INT NULL,
    PROCESSED_BY INT NULL,
    PROCESS_RESULTS VARCHAR(4000) NULL,
    PROCESS_RESULT_FILE_PATH VARCHAR(500) NULL,
    PROCESS_PERCENTAGE DECIMAL(5,2) NULL,
    PROCESS_PROGRESS_INFO VARCHAR(4000) NULL
);

CREATE TABLE COUNTERS_RADAR (NEXT_RADAR_PROCESS_ID INT NOT NULL);

CREATE TABLE SYS_CONFIG (NATIVE_SERVER_ID INT NOT NULL);

INSERT INTO COUNTERS_RADAR (NEXT_RADAR_PROCESS_ID) VALUES (1);

INSERT INTO SYS_CONFIG (NATIVE_SERVER_ID) VALUES (1);

-- Interval in minutes. Only activities that ProcessDiagnostics knows are active by default.
INSERT INTO RADAR_ACTIVITIES (ACTIVITY_ID, ACTIVITY_NAME, ACTIVITY_TYPE, ACTIVITY_MODE, IS_ACTIVE, PROCESS_INTERVAL, IS_APPLICABLE_IN_AZURE) VALUES
    (1, 'Database maintenance (reindexing)', 1, 1, 0, 1440, 1),
    (2, 'Analyze diagnostics (resource utilization)', 1, 1, 1, 60, 0),
    (3, 'Run sanity checks (database health)', 1, 1, 1, 1440, 1),
    (4, 'Analyze database health (deadlock health)', 1, 1, 1, 60, 0),
    (5, 'Analyze log drive (disk space)', 1, 1, 1, 60, 0),
    (6, 'Analyze long running queries (slow agent jobs)', 1, 1, 1, 1440, 0),
    (7, 'Analyze queries (missing indexes)', 1, 1, 1, 1440, 0),
    (8, 'Purge logs (error logs)', 1, 1, 1, 1440, 0),
    (9, 'Deadlock notification (deadlock monitor)', 1, 1, 1, 5, 0),
    (13, 'Temporary and backup tables', 1, 1, 0, 1440, 0),
    (14, 'Temporary vault usage', 1, 1, 0, 1440, 1);
