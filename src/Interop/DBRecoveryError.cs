/*
 * Result codes for native recovery calls: SUCCESS is 0 and each later member counts up by one, so
 * INVALID_PARAM is 1 and FILE_NOT_FOUND is 2. InteropBroken compares raw int returns against
 * (int)SUCCESS.
 */
namespace ZALRELIN.Device.Android.Broken.Interop
{
    enum DBRecoveryError
    {
        SUCCESS = 0,
        INVALID_PARAM,
        FILE_NOT_FOUND,
        FAIL_TO_READFILE,
        INVALID_FORMAT,
        NOT_INIT,
        OBJECT_NULL,
        DB_OPEN_FAILED,
        DB_PREPARE_FAILED,
        POINT_NULL,
        INVALID_SQL,
        FAIL_TO_FIND_TABLESQL,
        EXEC_FAIL,
        REMOVEDB_FAIL,
        FAIL_TO_STOP_SCAN,
        NO_EXPECT_VERSION,
        FAIL_TO_COMMITE,
        OPERATOR_INTERRUPT,
        FAIL_TO_CREATE_TEMP_FILE,
        RECORD_EXIST,
        WAL_NO_MATCH_DB,
    }
}
