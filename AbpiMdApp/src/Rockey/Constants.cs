namespace AbpiMdApp.Rockey
{
    public static class Constants
    {
        /// <summary>
        /// Values are sent to the key as command codes, so members are matched by number, not by
        /// declaration order; RY_FIND through RY_SEED take 1 to 8 implicitly, and inserting a
        /// member here would shift them.
        /// </summary>
        public enum Ry4Cmd : ushort
        {
            RY_FIND = 1, //RY_FIND 寻找加密锁
            RY_FIND_NEXT, //RY_FIND_NEXT 找下一个加密锁
            RY_OPEN, //RY_OPEN 打开加密锁
            RY_CLOSE, //RY_CLOSE 关闭加密锁
            RY_READ, //RY_READ 从加密锁中读数据
            RY_WRITE, //RY_WRITE 向加密锁中写数据
            RY_RANDOM,//RY_RANDOM 产生随机数
            RY_SEED,  //RY_SEED promte seed
            /// <summary>
            /// Declared before RY_READ_USERID but numbered 11; nothing is numbered 9.
            /// </summary>
            RY_SET_MODULE = 11, //RY_SET_MODULE 设置加密锁中的乘数、模数、被加运算模数
            RY_READ_USERID = 10, //RY_READ_USERID 读用户唯一的ID号
            RY_CHECK_MODULE = 12, //RY_CHECK_MODULE 测试加密锁中的乘数、模数、被加运算模数是否能使加密锁产生64种可能(Level2为36种)
            /// <summary>
            /// Continues from 12, so RY_WRITE_ARITHMETIC is 13 and RY_CALCULATE1 to RY_CALCULATE3
            /// are 14 to 16.
            /// </summary>
            RY_WRITE_ARITHMETIC, //RY_WRITE_ARITHMETIC 向加密锁里写运算公式（操作符）
            RY_CALCULATE1, //RY_CALCULATE1 得到一个公式（设置在加密锁内的两个数相运算得出的结果）
            RY_CALCULATE2,
            RY_CALCULATE3
        };

        /// <summary>
        /// Unsigned because every failure code has the top bit set, which would not fit a signed
        /// int.
        /// </summary>
        public enum Ry4ErrCode : uint
        {
            //RY4 Error code
            ERR_SUCCESS = 0x00000000,  //操作成功
            ERR_NO_PARALLEL_PORT = 0x80300001, //没有可以利用的并口
            ERR_NO_DRIVER = 0x80300002, //没有安装加密锁驱动程序
            ERR_NO_ROCKEY = 0x80300003, //没有找到匹配的加密锁
            ERR_INVALID_PASSWORD = 0x80300004, //非法的用户密码
            ERR_INVALID_PASSWORD_OR_ID = 0x80300005,//非法的用户密码或加密锁号
            ERR_SETID = 0x80300006, //不能设置加密锁
            ERR_INVALID_ADDR_OR_SIZE = 0x80300007, //非法的地址或大小
            ERR_UNKNOWN_COMMAND = 0x80300008, //非法的命令码
            ERR_NOTBELEVEL3 = 0x80300009,
            ERR_READ = 0x8030000a, //读错误
            ERR_WRITE = 0x8030000b, //写错误
            ERR_RANDOM = 0x8030000c, //产生随机数错误
            ERR_SEED = 0x8030000d, //设置随机数种子错误
            ERR_CALCULATE = 0x8030000e, //计算错误
            ERR_NO_OPEN = 0x8030000f,
            ERR_OPEN_OVERFLOW = 0x80300010,
            ERR_NOMORE = 0x80300011,
            ERR_NEED_FIND = 0x80300012, //调用先前必须先调用RY_FIND或者RY_FIND_NEXT
            ERR_DECREASE = 0x80300013,

            //AppError
            ERR_AR_BADCOMMAND = 0x80300014,   //非法的运算公式命令码
            ERR_AR_UNKNOWN_OPCODE = 0x80300015,  //非法的运算公式操作符(+ - * %)
            ERR_AR_WRONGBEGIN = 0x80300016,  //非法的运算公式起始（以操作符开始）
            ERR_AR_WRONG_END = 0x80300017,   //非法的运算公式结尾（没有操作数结尾)
            ERR_AR_VALUEOVERFLOW = 0x80300018,  //非法的运算公式（计算结果溢出）                       

            ERR_UNKNOWN = 0x8030ffff, //未知错误

            //AppError
            ERR_RECEIVE_NULL = 0x80300100,   //接收发送的命令无回应
            ERR_PRNPORT_BUSY = 0x80300101,   //发送数据时端口状态信号线非法
           
        };
    }
}
