DECLARE
    -- Drops the HybridStore tables, children first; a missing table (ORA-00942) is skipped.
    PROCEDURE DropTable(vName IN VARCHAR2) IS
    BEGIN
        EXECUTE IMMEDIATE 'DROP TABLE %OWNER%.' || vName || ' PURGE';
    EXCEPTION
        WHEN OTHERS THEN
            IF SQLCODE != -942 THEN RAISE; END IF;
    END;
BEGIN
    DropTable('HS_JOB_STEPS');
    DropTable('HS_JOB_SCHEDULE');
    DropTable('HS_JOB');
    DropTable('HS_FILE_WORK');
    DropTable('HS_FILE_LOCATION');
    DropTable('HS_FILE');
    DropTable('HS_FILE_SHARED');
    DropTable('HS_SCHEME_LOCATION');
    DropTable('HS_SCHEME');
    DropTable('HS_LOCATION');
    DropTable('HS_VERSION');
END;
