BEGIN
    -- Drops the package with all procedures; a missing package (ORA-04043) is skipped.
    EXECUTE IMMEDIATE 'DROP PACKAGE %OWNER%.HSPACK';
EXCEPTION
    WHEN OTHERS THEN
        IF SQLCODE != -4043 THEN RAISE; END IF;
END;
