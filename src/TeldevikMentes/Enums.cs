/*
 * Declares the enums for create or update mode, log levels and product types.
 */
namespace ralvolor
{
    enum ModeEnum
    {
        CREATE,
        UPDATE
    };
    enum LogEnum
    {
        HIBA,
        INFO,
        FIGYELMEZTETES,
        DEBUG
    }

    enum ProductTypeEnum
    {
        SZ7,
        MU,
        QS
    }
}
