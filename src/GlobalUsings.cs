// Logger, LogMode and LoggerLogType are used bare in most files; two files alias them instead.
global using TORTELIX.Utils;
