CREATE OR REPLACE PACKAGE %OWNER%.HSPACK AS
    -- The HybridStore procedures; the server binds their parameters by position.
    TYPE T_RESULT_CUR IS REF CURSOR;

    PROCEDURE GetFile(vHsFileId IN NUMBER, vSharedId OUT NUMBER, vSchemeId OUT NUMBER, vName OUT NVARCHAR2, vCreationDate OUT DATE,
        vRetentionDate OUT DATE, vCheckSum OUT VARCHAR2, vFileSize OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR);
    PROCEDURE GetFileBySharedIdDetailed(vSharedId IN NUMBER, vIfNotInLocation IN NUMBER, vHsFileId OUT NUMBER, vSchemeId OUT NUMBER, vName OUT NVARCHAR2,
        vCreationDate OUT DATE, vRetentionDate OUT DATE, vCheckSum OUT VARCHAR2, vFileSize OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR);
    PROCEDURE FindExistingFiles(vFileSize IN NUMBER, vCheckSum IN VARCHAR2, RESULT_CUR OUT T_RESULT_CUR);
    PROCEDURE WriteNewFile(vSchemeId IN NUMBER, vName IN NVARCHAR2, vCreationDate IN DATE, vRetentionDate IN DATE, vCheckSum IN VARCHAR2, vFileSize IN NUMBER,
        vContainerSid IN NUMBER, vContainerItem IN VARCHAR2, vFileType IN NUMBER, vHsFileId OUT NUMBER, vSharedId OUT NUMBER);
    PROCEDURE WriteFileLocation(vSharedId IN NUMBER, vLocationId IN NUMBER, vPartPosition IN NUMBER, vLocationRef IN VARCHAR2, vPartCheckSum IN VARCHAR2, vPartSize IN NUMBER);
    PROCEDURE DeleteFileLocation(vSharedId IN NUMBER, vLocationId IN NUMBER, vResult OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR);
    PROCEDURE ListFileLocation(vSharedId IN NUMBER, vName OUT NVARCHAR2, vMaxRetention OUT DATE, vCheckSum OUT VARCHAR2, vFileSize OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR);
    PROCEDURE WriteDuplicate(vSharedId IN NUMBER, vSchemeId IN NUMBER, vName IN NVARCHAR2, vCreationDate IN DATE, vRetentionDate IN DATE, vHsFileId OUT NUMBER);
    PROCEDURE ChangeFileRef(vSharedId IN NUMBER, vLocationId IN NUMBER, vPartPosition IN NUMBER, vLocationRef IN VARCHAR2);
    PROCEDURE IncreaseRetentionDate(vHsFileId IN NUMBER, vNewRetentionDate IN DATE, vChanged OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR);
    PROCEDURE DeleteFileAll(vHsFileId IN NUMBER, vRetentionDate OUT DATE, vFileSize OUT NUMBER, vResult OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR);
    PROCEDURE DuplicateFile(vHsFileIdOld IN NUMBER, vSchemeId IN NUMBER, vName IN NVARCHAR2, vCreationDate IN DATE, vRetentionDate IN DATE, vAllLocations IN NUMBER,
        vHsFileIdNew OUT NUMBER, vSharedId OUT NUMBER, vMaxRetention OUT DATE, vCheckSum OUT VARCHAR2, vFileSize OUT NUMBER, vUpdateRetention OUT NUMBER,
        RESULT_CUR OUT T_RESULT_CUR);
    PROCEDURE WriteFileWork(vSharedId IN NUMBER, vType IN NUMBER, vLocationId IN NUMBER, vPriority IN NUMBER);
END HSPACK;
--SEPARATOR--
CREATE OR REPLACE PACKAGE BODY %OWNER%.HSPACK AS
    -- A file that never ends is kept until this date.
    cForever CONSTANT DATE := DATE '9999-12-31';

    -- The parts of a content with the content's columns; a zero-byte file (shared id 0) is read
    -- from every zero-byte location.
    PROCEDURE OpenFull(vSharedId IN NUMBER, RESULT_CUR OUT T_RESULT_CUR) IS
    BEGIN
        OPEN RESULT_CUR FOR
            SELECT s.SharedId, s.FileType, s.ContainerSid, s.ContainerItem, l.LocationId, l.PartPosition, l.LocationRef, l.PartCheckSum, l.PartSize
            FROM %OWNER%.HS_FILE_SHARED s JOIN %OWNER%.HS_FILE_LOCATION l ON l.SharedId = s.SharedId
            WHERE s.SharedId = vSharedId
            UNION ALL
            SELECT 0, 0, NULL, NULL, z.LocationId, -1, NULL, NULL, NULL
            FROM %OWNER%.HS_LOCATION z
            WHERE vSharedId = 0 AND LOWER(z.LocationType) = 'zerobytelocation';
    END OpenFull;

    -- The parts of a content, of one location when vLocationId is given; none for a NULL shared id.
    PROCEDURE OpenPhys(vSharedId IN NUMBER, vLocationId IN NUMBER, RESULT_CUR OUT T_RESULT_CUR) IS
    BEGIN
        OPEN RESULT_CUR FOR
            SELECT SharedId, LocationId, PartPosition, LocationRef
            FROM %OWNER%.HS_FILE_LOCATION
            WHERE SharedId = vSharedId AND (vLocationId IS NULL OR LocationId = vLocationId)
            ORDER BY LocationId, PartPosition;
    END OpenPhys;

    PROCEDURE GetFile(vHsFileId IN NUMBER, vSharedId OUT NUMBER, vSchemeId OUT NUMBER, vName OUT NVARCHAR2, vCreationDate OUT DATE,
        vRetentionDate OUT DATE, vCheckSum OUT VARCHAR2, vFileSize OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR) IS
    BEGIN
        -- An unknown file raises NO_DATA_FOUND.
        SELECT f.SharedId, f.SchemeId, f.Name, f.CreationDate, f.RetentionDate, s.CheckSum, s.FileSize
        INTO vSharedId, vSchemeId, vName, vCreationDate, vRetentionDate, vCheckSum, vFileSize
        FROM %OWNER%.HS_FILE f JOIN %OWNER%.HS_FILE_SHARED s ON s.SharedId = f.SharedId
        WHERE f.HsFileId = vHsFileId;
        OpenFull(vSharedId, RESULT_CUR);
    END GetFile;

    PROCEDURE GetFileBySharedIdDetailed(vSharedId IN NUMBER, vIfNotInLocation IN NUMBER, vHsFileId OUT NUMBER, vSchemeId OUT NUMBER, vName OUT NVARCHAR2,
        vCreationDate OUT DATE, vRetentionDate OUT DATE, vCheckSum OUT VARCHAR2, vFileSize OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR) IS
    BEGIN
        -- The newest file of the content; with vIfNotInLocation (not 0) NO_DATA_FOUND is raised
        -- when the content is already held in that location.
        SELECT HsFileId, SchemeId, Name, CreationDate, RetentionDate, CheckSum, FileSize
        INTO vHsFileId, vSchemeId, vName, vCreationDate, vRetentionDate, vCheckSum, vFileSize
        FROM (SELECT f.HsFileId, f.SchemeId, f.Name, f.CreationDate, f.RetentionDate, s.CheckSum, s.FileSize
              FROM %OWNER%.HS_FILE f JOIN %OWNER%.HS_FILE_SHARED s ON s.SharedId = f.SharedId
              WHERE f.SharedId = vSharedId
                AND (vIfNotInLocation = 0 OR NOT EXISTS (SELECT 1 FROM %OWNER%.HS_FILE_LOCATION x WHERE x.SharedId = vSharedId AND x.LocationId = vIfNotInLocation))
              ORDER BY f.HsFileId DESC)
        WHERE ROWNUM = 1;
        OpenFull(vSharedId, RESULT_CUR);
    END GetFileBySharedIdDetailed;

    PROCEDURE FindExistingFiles(vFileSize IN NUMBER, vCheckSum IN VARCHAR2, RESULT_CUR OUT T_RESULT_CUR) IS
    BEGIN
        OPEN RESULT_CUR FOR
            SELECT s.SharedId, s.CheckSum, s.FileSize, s.MaxRetention,
                   s.SharedId, s.FileType, s.ContainerSid, s.ContainerItem, l.LocationId, l.PartPosition, l.LocationRef, l.PartCheckSum, l.PartSize
            FROM %OWNER%.HS_FILE_SHARED s JOIN %OWNER%.HS_FILE_LOCATION l ON l.SharedId = s.SharedId
            WHERE s.FileSize = vFileSize AND s.CheckSum = vCheckSum
            ORDER BY s.SharedId, l.LocationId;
    END FindExistingFiles;

    PROCEDURE WriteNewFile(vSchemeId IN NUMBER, vName IN NVARCHAR2, vCreationDate IN DATE, vRetentionDate IN DATE, vCheckSum IN VARCHAR2, vFileSize IN NUMBER,
        vContainerSid IN NUMBER, vContainerItem IN VARCHAR2, vFileType IN NUMBER, vHsFileId OUT NUMBER, vSharedId OUT NUMBER) IS
    BEGIN
        INSERT INTO %OWNER%.HS_FILE_SHARED (CheckSum, FileSize, MaxRetention, FileType, ContainerSid, ContainerItem)
        VALUES (vCheckSum, vFileSize, NVL(vRetentionDate, cForever), vFileType, vContainerSid, vContainerItem)
        RETURNING SharedId INTO vSharedId;
        INSERT INTO %OWNER%.HS_FILE (SharedId, SchemeId, Name, CreationDate, RetentionDate)
        VALUES (vSharedId, vSchemeId, vName, vCreationDate, vRetentionDate)
        RETURNING HsFileId INTO vHsFileId;
    END WriteNewFile;

    PROCEDURE WriteFileLocation(vSharedId IN NUMBER, vLocationId IN NUMBER, vPartPosition IN NUMBER, vLocationRef IN VARCHAR2, vPartCheckSum IN VARCHAR2, vPartSize IN NUMBER) IS
    BEGIN
        -- A part written again to the same location replaces the earlier reference.
        UPDATE %OWNER%.HS_FILE_LOCATION
        SET LocationRef = vLocationRef, PartCheckSum = vPartCheckSum, PartSize = vPartSize
        WHERE SharedId = vSharedId AND LocationId = vLocationId AND PartPosition = vPartPosition;
        IF SQL%ROWCOUNT = 0 THEN
            INSERT INTO %OWNER%.HS_FILE_LOCATION (SharedId, LocationId, PartPosition, LocationRef, PartCheckSum, PartSize)
            VALUES (vSharedId, vLocationId, vPartPosition, vLocationRef, vPartCheckSum, vPartSize);
        END IF;
    END WriteFileLocation;

    PROCEDURE DeleteFileLocation(vSharedId IN NUMBER, vLocationId IN NUMBER, vResult OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR) IS
        vHere NUMBER;
        vElsewhere NUMBER;
    BEGIN
        -- 0: the location holds nothing of the content, 1: deleted (the removed parts are
        -- returned), 2: refused, no other location holds the content.
        SELECT COUNT(CASE WHEN LocationId = vLocationId THEN 1 END), COUNT(CASE WHEN LocationId <> vLocationId THEN 1 END)
        INTO vHere, vElsewhere
        FROM %OWNER%.HS_FILE_LOCATION WHERE SharedId = vSharedId;
        IF vHere = 0 THEN
            vResult := 0;
        ELSIF vElsewhere = 0 THEN
            vResult := 2;
        ELSE
            vResult := 1;
        END IF;
        OpenPhys(CASE WHEN vResult = 1 THEN vSharedId END, vLocationId, RESULT_CUR);
        IF vResult = 1 THEN
            DELETE FROM %OWNER%.HS_FILE_LOCATION WHERE SharedId = vSharedId AND LocationId = vLocationId;
        END IF;
    END DeleteFileLocation;

    PROCEDURE ListFileLocation(vSharedId IN NUMBER, vName OUT NVARCHAR2, vMaxRetention OUT DATE, vCheckSum OUT VARCHAR2, vFileSize OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR) IS
    BEGIN
        -- The name is that of the newest file of the content; an unknown content raises NO_DATA_FOUND.
        SELECT Name, MaxRetention, CheckSum, FileSize
        INTO vName, vMaxRetention, vCheckSum, vFileSize
        FROM (SELECT f.Name, s.MaxRetention, s.CheckSum, s.FileSize
              FROM %OWNER%.HS_FILE_SHARED s LEFT JOIN %OWNER%.HS_FILE f ON f.SharedId = s.SharedId
              WHERE s.SharedId = vSharedId
              ORDER BY f.HsFileId DESC)
        WHERE ROWNUM = 1;
        OpenPhys(vSharedId, NULL, RESULT_CUR);
    END ListFileLocation;

    PROCEDURE WriteDuplicate(vSharedId IN NUMBER, vSchemeId IN NUMBER, vName IN NVARCHAR2, vCreationDate IN DATE, vRetentionDate IN DATE, vHsFileId OUT NUMBER) IS
    BEGIN
        INSERT INTO %OWNER%.HS_FILE (SharedId, SchemeId, Name, CreationDate, RetentionDate)
        VALUES (vSharedId, vSchemeId, vName, vCreationDate, vRetentionDate)
        RETURNING HsFileId INTO vHsFileId;
        UPDATE %OWNER%.HS_FILE_SHARED
        SET MaxRetention = NVL(vRetentionDate, cForever)
        WHERE SharedId = vSharedId AND MaxRetention < NVL(vRetentionDate, cForever);
    END WriteDuplicate;

    PROCEDURE ChangeFileRef(vSharedId IN NUMBER, vLocationId IN NUMBER, vPartPosition IN NUMBER, vLocationRef IN VARCHAR2) IS
    BEGIN
        UPDATE %OWNER%.HS_FILE_LOCATION
        SET LocationRef = vLocationRef
        WHERE SharedId = vSharedId AND LocationId = vLocationId AND PartPosition = vPartPosition;
    END ChangeFileRef;

    PROCEDURE IncreaseRetentionDate(vHsFileId IN NUMBER, vNewRetentionDate IN DATE, vChanged OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR) IS
        vSharedId NUMBER;
        vMaxRetention DATE;
    BEGIN
        -- Only a later date is taken (a NULL retention never ends). The parts are returned only
        -- when the content's longest retention grows, since only then must the locations change.
        UPDATE %OWNER%.HS_FILE
        SET RetentionDate = vNewRetentionDate
        WHERE HsFileId = vHsFileId AND RetentionDate < vNewRetentionDate
        RETURNING SharedId INTO vSharedId;
        IF SQL%ROWCOUNT = 0 THEN
            vSharedId := NULL;
        END IF;
        vChanged := CASE WHEN vSharedId IS NULL THEN 0 ELSE 1 END;
        IF vSharedId IS NOT NULL THEN
            SELECT MaxRetention INTO vMaxRetention FROM %OWNER%.HS_FILE_SHARED WHERE SharedId = vSharedId;
            IF vMaxRetention >= vNewRetentionDate THEN
                vSharedId := NULL;
            ELSE
                UPDATE %OWNER%.HS_FILE_SHARED SET MaxRetention = vNewRetentionDate WHERE SharedId = vSharedId;
            END IF;
        END IF;
        OpenPhys(vSharedId, NULL, RESULT_CUR);
    END IncreaseRetentionDate;

    PROCEDURE DeleteFileAll(vHsFileId IN NUMBER, vRetentionDate OUT DATE, vFileSize OUT NUMBER, vResult OUT NUMBER, RESULT_CUR OUT T_RESULT_CUR) IS
        vSharedId NUMBER;
        vCount NUMBER;
    BEGIN
        -- 0: no such file, 1: deleted, 2: refused before the retention date (a NULL date never
        -- passes), 3: refused, other contents still refer to it as their container. With the
        -- content's last file its parts are removed and returned.
        SELECT MAX(f.SharedId), MAX(f.RetentionDate), MAX(s.FileSize), COUNT(*)
        INTO vSharedId, vRetentionDate, vFileSize, vCount
        FROM %OWNER%.HS_FILE f JOIN %OWNER%.HS_FILE_SHARED s ON s.SharedId = f.SharedId
        WHERE f.HsFileId = vHsFileId;
        IF vCount = 0 THEN
            vResult := 0;
        ELSIF vRetentionDate IS NULL OR vRetentionDate > CAST(SYS_EXTRACT_UTC(SYSTIMESTAMP) AS DATE) THEN
            vResult := 2;
        ELSE
            SELECT COUNT(*) INTO vCount FROM %OWNER%.HS_FILE_SHARED WHERE ContainerSid = vSharedId;
            vResult := CASE WHEN vCount > 0 THEN 3 ELSE 1 END;
        END IF;
        IF vResult <> 1 THEN
            OpenPhys(NULL, NULL, RESULT_CUR);
            RETURN;
        END IF;

        DELETE FROM %OWNER%.HS_FILE WHERE HsFileId = vHsFileId;
        SELECT COUNT(*) INTO vCount FROM %OWNER%.HS_FILE WHERE SharedId = vSharedId;
        IF vSharedId = 0 OR vCount > 0 THEN
            OpenPhys(NULL, NULL, RESULT_CUR);
            RETURN;
        END IF;
        OpenPhys(vSharedId, NULL, RESULT_CUR);
        DELETE FROM %OWNER%.HS_FILE_LOCATION WHERE SharedId = vSharedId;
        DELETE FROM %OWNER%.HS_FILE_WORK WHERE SharedId = vSharedId;
        DELETE FROM %OWNER%.HS_FILE_SHARED WHERE SharedId = vSharedId;
    END DeleteFileAll;

    PROCEDURE DuplicateFile(vHsFileIdOld IN NUMBER, vSchemeId IN NUMBER, vName IN NVARCHAR2, vCreationDate IN DATE, vRetentionDate IN DATE, vAllLocations IN NUMBER,
        vHsFileIdNew OUT NUMBER, vSharedId OUT NUMBER, vMaxRetention OUT DATE, vCheckSum OUT VARCHAR2, vFileSize OUT NUMBER, vUpdateRetention OUT NUMBER,
        RESULT_CUR OUT T_RESULT_CUR) IS
    BEGIN
        -- A new file of the old file's content (an unknown old file raises NO_DATA_FOUND). The
        -- content's parts are returned from every location (vAllLocations is not needed for that).
        SELECT f.SharedId, s.MaxRetention, s.CheckSum, s.FileSize
        INTO vSharedId, vMaxRetention, vCheckSum, vFileSize
        FROM %OWNER%.HS_FILE f JOIN %OWNER%.HS_FILE_SHARED s ON s.SharedId = f.SharedId
        WHERE f.HsFileId = vHsFileIdOld;
        INSERT INTO %OWNER%.HS_FILE (SharedId, SchemeId, Name, CreationDate, RetentionDate)
        VALUES (vSharedId, vSchemeId, vName, vCreationDate, vRetentionDate)
        RETURNING HsFileId INTO vHsFileIdNew;
        vUpdateRetention := 0;
        IF NVL(vRetentionDate, cForever) > vMaxRetention THEN
            vMaxRetention := NVL(vRetentionDate, cForever);
            vUpdateRetention := 1;
            UPDATE %OWNER%.HS_FILE_SHARED SET MaxRetention = vMaxRetention WHERE SharedId = vSharedId;
        END IF;
        OpenFull(vSharedId, RESULT_CUR);
    END DuplicateFile;

    PROCEDURE WriteFileWork(vSharedId IN NUMBER, vType IN NUMBER, vLocationId IN NUMBER, vPriority IN NUMBER) IS
    BEGIN
        INSERT INTO %OWNER%.HS_FILE_WORK (SharedId, Type, LocationId, Priority)
        VALUES (vSharedId, vType, vLocationId, vPriority);
    END WriteFileWork;
END HSPACK;
