-- HybridStore procedures (SQL Server), one per batch. Parameters are named as the server binds
-- them; result rows are returned as a result set.
CREATE PROCEDURE %OWNER%.HS_GetFile
    @HsFileId bigint,
    @SharedId bigint OUTPUT,
    @SchemeId int OUTPUT,
    @Name nvarchar(250) OUTPUT,
    @CreationDate datetime OUTPUT,
    @RetentionDate datetime OUTPUT,
    @CheckSum varchar(250) OUTPUT,
    @FileSize bigint OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @SharedId = f.SharedId, @SchemeId = f.SchemeId, @Name = f.Name, @CreationDate = f.CreationDate,
           @RetentionDate = f.RetentionDate, @CheckSum = s.CheckSum, @FileSize = s.FileSize
    FROM %OWNER%.HS_FILE f JOIN %OWNER%.HS_FILE_SHARED s ON s.SharedId = f.SharedId
    WHERE f.HsFileId = @HsFileId;

    -- A zero-byte file (shared id 0) is read from every zero-byte location.
    SELECT s.SharedId, s.FileType, s.ContainerSid, s.ContainerItem, l.LocationId, l.PartPosition, l.LocationRef, l.PartCheckSum, l.PartSize
    FROM %OWNER%.HS_FILE_SHARED s JOIN %OWNER%.HS_FILE_LOCATION l ON l.SharedId = s.SharedId
    WHERE s.SharedId = @SharedId
    UNION ALL
    SELECT 0, 0, NULL, NULL, z.LocationId, -1, '', NULL, NULL
    FROM %OWNER%.HS_LOCATION z
    WHERE @SharedId = 0 AND LOWER(z.LocationType) = 'zerobytelocation';
END
GO
CREATE PROCEDURE %OWNER%.HS_GetFileBySharedIdDetailed
    @SharedId bigint,
    @IfNotInLocation int,
    @HsFileId bigint OUTPUT,
    @SchemeId int OUTPUT,
    @Name nvarchar(250) OUTPUT,
    @CreationDate datetime OUTPUT,
    @RetentionDate datetime OUTPUT,
    @CheckSum varchar(250) OUTPUT,
    @FileSize bigint OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    -- The newest file of the content; with IfNotInLocation (not 0) nothing is returned when the
    -- content is already held in that location.
    SELECT TOP 1 @HsFileId = f.HsFileId, @SchemeId = f.SchemeId, @Name = f.Name, @CreationDate = f.CreationDate,
           @RetentionDate = f.RetentionDate, @CheckSum = s.CheckSum, @FileSize = s.FileSize
    FROM %OWNER%.HS_FILE f JOIN %OWNER%.HS_FILE_SHARED s ON s.SharedId = f.SharedId
    WHERE f.SharedId = @SharedId
      AND (@IfNotInLocation = 0 OR NOT EXISTS (SELECT 1 FROM %OWNER%.HS_FILE_LOCATION x WHERE x.SharedId = @SharedId AND x.LocationId = @IfNotInLocation))
    ORDER BY f.HsFileId DESC;

    SELECT s.SharedId, s.FileType, s.ContainerSid, s.ContainerItem, l.LocationId, l.PartPosition, l.LocationRef, l.PartCheckSum, l.PartSize
    FROM %OWNER%.HS_FILE_SHARED s JOIN %OWNER%.HS_FILE_LOCATION l ON l.SharedId = s.SharedId
    WHERE s.SharedId = @SharedId AND @HsFileId IS NOT NULL
    UNION ALL
    SELECT 0, 0, NULL, NULL, z.LocationId, -1, '', NULL, NULL
    FROM %OWNER%.HS_LOCATION z
    WHERE @SharedId = 0 AND @HsFileId IS NOT NULL AND LOWER(z.LocationType) = 'zerobytelocation';
END
GO
CREATE PROCEDURE %OWNER%.HS_FindExistingFiles
    @FileSize bigint,
    @CheckSum varchar(250)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT s.SharedId, s.CheckSum, s.FileSize, s.MaxRetention,
           s.SharedId, s.FileType, s.ContainerSid, s.ContainerItem, l.LocationId, l.PartPosition, l.LocationRef, l.PartCheckSum, l.PartSize
    FROM %OWNER%.HS_FILE_SHARED s JOIN %OWNER%.HS_FILE_LOCATION l ON l.SharedId = s.SharedId
    WHERE s.FileSize = @FileSize AND s.CheckSum = @CheckSum
    ORDER BY s.SharedId, l.LocationId;
END
GO
CREATE PROCEDURE %OWNER%.HS_WriteNewFile
    @SchemeId int,
    @Name nvarchar(250),
    @CreationDate datetime,
    @RetentionDate datetime,
    @CheckSum varchar(250),
    @FileSize bigint,
    @ContainerSid bigint,
    @ContainerItem varchar(50),
    @FileType int,
    @HsFileId bigint OUTPUT,
    @SharedId bigint OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO %OWNER%.HS_FILE_SHARED (CheckSum, FileSize, MaxRetention, FileType, ContainerSid, ContainerItem)
    VALUES (@CheckSum, @FileSize, ISNULL(@RetentionDate, '9999-12-31T00:00:00'), @FileType, @ContainerSid, @ContainerItem);
    SET @SharedId = SCOPE_IDENTITY();

    INSERT INTO %OWNER%.HS_FILE (SharedId, SchemeId, Name, CreationDate, RetentionDate)
    VALUES (@SharedId, @SchemeId, @Name, @CreationDate, @RetentionDate);
    SET @HsFileId = SCOPE_IDENTITY();
END
GO
CREATE PROCEDURE %OWNER%.HS_WriteFileLocation
    @SharedId bigint,
    @LocationId int,
    @PartPosition bigint,
    @LocationRef varchar(250),
    @PartCheckSum varchar(250),
    @PartSize bigint
AS
BEGIN
    SET NOCOUNT ON;
    -- A part written again to the same location replaces the earlier reference.
    UPDATE %OWNER%.HS_FILE_LOCATION
    SET LocationRef = @LocationRef, PartCheckSum = @PartCheckSum, PartSize = @PartSize
    WHERE SharedId = @SharedId AND LocationId = @LocationId AND PartPosition = @PartPosition;

    IF @@ROWCOUNT = 0
        INSERT INTO %OWNER%.HS_FILE_LOCATION (SharedId, LocationId, PartPosition, LocationRef, PartCheckSum, PartSize)
        VALUES (@SharedId, @LocationId, @PartPosition, @LocationRef, @PartCheckSum, @PartSize);
END
GO
CREATE PROCEDURE %OWNER%.HS_DeleteFileLocation
    @SharedId bigint,
    @LocationId int,
    @Result tinyint OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    -- 0: the location holds nothing of the content, 1: deleted (the removed parts are returned),
    -- 2: refused, no other location holds the content.
    IF NOT EXISTS (SELECT 1 FROM %OWNER%.HS_FILE_LOCATION WHERE SharedId = @SharedId AND LocationId = @LocationId)
    BEGIN
        SET @Result = 0;
        RETURN;
    END
    IF NOT EXISTS (SELECT 1 FROM %OWNER%.HS_FILE_LOCATION WHERE SharedId = @SharedId AND LocationId <> @LocationId)
    BEGIN
        SET @Result = 2;
        RETURN;
    END

    SELECT SharedId, LocationId, PartPosition, LocationRef
    FROM %OWNER%.HS_FILE_LOCATION
    WHERE SharedId = @SharedId AND LocationId = @LocationId;

    DELETE FROM %OWNER%.HS_FILE_LOCATION WHERE SharedId = @SharedId AND LocationId = @LocationId;
    SET @Result = 1;
END
GO
CREATE PROCEDURE %OWNER%.HS_ListFileLocation
    @SharedId bigint,
    @Name nvarchar(250) OUTPUT,
    @MaxRetention datetime OUTPUT,
    @CheckSum varchar(250) OUTPUT,
    @FileSize bigint OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    -- The name is that of the newest file of the content.
    SELECT TOP 1 @Name = f.Name, @MaxRetention = s.MaxRetention, @CheckSum = s.CheckSum, @FileSize = s.FileSize
    FROM %OWNER%.HS_FILE_SHARED s LEFT JOIN %OWNER%.HS_FILE f ON f.SharedId = s.SharedId
    WHERE s.SharedId = @SharedId
    ORDER BY f.HsFileId DESC;

    SELECT SharedId, LocationId, PartPosition, LocationRef
    FROM %OWNER%.HS_FILE_LOCATION
    WHERE SharedId = @SharedId
    ORDER BY LocationId, PartPosition;
END
GO
CREATE PROCEDURE %OWNER%.HS_WriteDuplicate
    @SharedId bigint,
    @SchemeId int,
    @Name nvarchar(250),
    @CreationDate datetime,
    @RetentionDate datetime,
    @HsFileId bigint OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO %OWNER%.HS_FILE (SharedId, SchemeId, Name, CreationDate, RetentionDate)
    VALUES (@SharedId, @SchemeId, @Name, @CreationDate, @RetentionDate);
    SET @HsFileId = SCOPE_IDENTITY();

    UPDATE %OWNER%.HS_FILE_SHARED
    SET MaxRetention = ISNULL(@RetentionDate, '9999-12-31T00:00:00')
    WHERE SharedId = @SharedId AND MaxRetention < ISNULL(@RetentionDate, '9999-12-31T00:00:00');
END
GO
CREATE PROCEDURE %OWNER%.HS_ChangeFileRef
    @SharedId bigint,
    @LocationId int,
    @PartPosition bigint,
    @LocationRef varchar(250)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE %OWNER%.HS_FILE_LOCATION
    SET LocationRef = @LocationRef
    WHERE SharedId = @SharedId AND LocationId = @LocationId AND PartPosition = @PartPosition;
END
GO
CREATE PROCEDURE %OWNER%.HS_IncreaseRetentionDate
    @HsFileId bigint,
    @NewRetentionDate datetime,
    @Changed bit OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @SharedId bigint, @MaxRetention datetime;
    -- Only a later date is taken (a NULL retention never ends). The parts are returned only
    -- when the content's longest retention grows, since only then must the locations change.
    UPDATE %OWNER%.HS_FILE
    SET RetentionDate = @NewRetentionDate, @SharedId = SharedId
    WHERE HsFileId = @HsFileId AND RetentionDate < @NewRetentionDate;

    IF @SharedId IS NULL
    BEGIN
        SET @Changed = 0;
        RETURN;
    END
    SET @Changed = 1;

    SELECT @MaxRetention = MaxRetention FROM %OWNER%.HS_FILE_SHARED WHERE SharedId = @SharedId;
    IF @MaxRetention >= @NewRetentionDate
        RETURN;

    UPDATE %OWNER%.HS_FILE_SHARED SET MaxRetention = @NewRetentionDate WHERE SharedId = @SharedId;
    SELECT SharedId, LocationId, PartPosition, LocationRef
    FROM %OWNER%.HS_FILE_LOCATION
    WHERE SharedId = @SharedId;
END
GO
CREATE PROCEDURE %OWNER%.HS_DeleteFileAll
    @HsFileId bigint,
    @RetentionDate datetime OUTPUT,
    @FileSize bigint OUTPUT,
    @Result tinyint OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @SharedId bigint;
    -- 0: no such file, 1: deleted, 2: refused before the retention date (a NULL date never
    -- passes), 3: refused, other contents still refer to it as their container. With the
    -- content's last file its parts are removed and returned.
    SELECT @SharedId = f.SharedId, @RetentionDate = f.RetentionDate, @FileSize = s.FileSize
    FROM %OWNER%.HS_FILE f JOIN %OWNER%.HS_FILE_SHARED s ON s.SharedId = f.SharedId
    WHERE f.HsFileId = @HsFileId;

    IF @SharedId IS NULL
    BEGIN
        SET @Result = 0;
        RETURN;
    END
    IF @RetentionDate IS NULL OR @RetentionDate > GETUTCDATE()
    BEGIN
        SET @Result = 2;
        RETURN;
    END
    IF EXISTS (SELECT 1 FROM %OWNER%.HS_FILE_SHARED WHERE ContainerSid = @SharedId)
    BEGIN
        SET @Result = 3;
        RETURN;
    END

    DELETE FROM %OWNER%.HS_FILE WHERE HsFileId = @HsFileId;
    SET @Result = 1;
    IF @SharedId = 0 OR EXISTS (SELECT 1 FROM %OWNER%.HS_FILE WHERE SharedId = @SharedId)
        RETURN;

    SELECT SharedId, LocationId, PartPosition, LocationRef
    FROM %OWNER%.HS_FILE_LOCATION
    WHERE SharedId = @SharedId;

    DELETE FROM %OWNER%.HS_FILE_LOCATION WHERE SharedId = @SharedId;
    DELETE FROM %OWNER%.HS_FILE_WORK WHERE SharedId = @SharedId;
    DELETE FROM %OWNER%.HS_FILE_SHARED WHERE SharedId = @SharedId;
END
GO
CREATE PROCEDURE %OWNER%.HS_DuplicateFile
    @HsFileIdOld bigint,
    @SchemeId int,
    @Name nvarchar(250),
    @CreationDate datetime,
    @RetentionDate datetime,
    @AllLocations bit,
    @HsFileIdNew bigint OUTPUT,
    @SharedId bigint OUTPUT,
    @MaxRetention datetime OUTPUT,
    @CheckSum varchar(250) OUTPUT,
    @FileSize bigint OUTPUT,
    @UpdateRetention bit OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    -- A new file of the old file's content; HsFileIdNew is -1 when the old file does not exist.
    -- The content's parts are returned from every location (AllLocations is not needed for that).
    SELECT @SharedId = f.SharedId, @MaxRetention = s.MaxRetention, @CheckSum = s.CheckSum, @FileSize = s.FileSize
    FROM %OWNER%.HS_FILE f JOIN %OWNER%.HS_FILE_SHARED s ON s.SharedId = f.SharedId
    WHERE f.HsFileId = @HsFileIdOld;

    IF @SharedId IS NULL
    BEGIN
        SET @HsFileIdNew = -1;
        RETURN;
    END

    INSERT INTO %OWNER%.HS_FILE (SharedId, SchemeId, Name, CreationDate, RetentionDate)
    VALUES (@SharedId, @SchemeId, @Name, @CreationDate, @RetentionDate);
    SET @HsFileIdNew = SCOPE_IDENTITY();

    SET @UpdateRetention = 0;
    IF ISNULL(@RetentionDate, '9999-12-31T00:00:00') > @MaxRetention
    BEGIN
        SET @MaxRetention = ISNULL(@RetentionDate, '9999-12-31T00:00:00');
        SET @UpdateRetention = 1;
        UPDATE %OWNER%.HS_FILE_SHARED SET MaxRetention = @MaxRetention WHERE SharedId = @SharedId;
    END

    SELECT s.SharedId, s.FileType, s.ContainerSid, s.ContainerItem, l.LocationId, l.PartPosition, l.LocationRef, l.PartCheckSum, l.PartSize
    FROM %OWNER%.HS_FILE_SHARED s JOIN %OWNER%.HS_FILE_LOCATION l ON l.SharedId = s.SharedId
    WHERE s.SharedId = @SharedId;
END
GO
CREATE PROCEDURE %OWNER%.HS_WriteFileWork
    @SharedId bigint,
    @Type int,
    @LocationId int,
    @Priority int
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO %OWNER%.HS_FILE_WORK (SharedId, Type, LocationId, Priority)
    VALUES (@SharedId, @Type, @LocationId, @Priority);
END
GO
