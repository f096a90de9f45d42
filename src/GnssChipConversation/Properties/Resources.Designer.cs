namespace GnssChipConversation.Properties {
    internal static class Resources {
        
        internal static string ConfigNotSet {
            get {
                return "Установка параметра {0} в значение {1} не удалась. Текущее значение параметра: {2}";
            }
        }
        
        internal static string ConfigSetError {
            get {
                return "Получено сообщение об ошибке при установке параметра: {0}";
            }
        }
        
        internal static string ConfigTimeoutError {
            get {
                return "Превышено время ожидания ответа от приёмника";
            }
        }
        
        internal static string ConfigUnknownError {
            get {
                return "Получено сообщение об ошибке при запросе параметра: {0}";
            }
        }
        
        internal static string CrcMismatchError {
            get {
                return "Ошибка приёма данных: Контрольная сумма не совпадает";
            }
        }
        
        internal static string ErrorParseStringCompile {
            get {
                return "Ошибка разбора строки: {0}\r\n\r\n\t{1}\r\n\r\nПожалуйста, используйте памятку:\r\n\t\\a\t- Колокольчик (оповещение)\r\n\t\\b\t- Удаление предыдущего символа\r\n\t\\f\t- Перевод страницы\r\n\t\\n\t- Новая строка\r\n\t\\r\t- Возврат каретки\r\n\t\\t\t- Горизонтальная табуляция\r\n\t\\v\t- Вертикальная табуляция\r\n\t\\'\t- Одиночные кавычки\r\n\t\\\"\t- Двойные кавычки\r\n\t\\\\\t- Обратная косая черта\r\n\t\\?\t- Литеральный знак вопроса\r\n\t\\ooo\t- Символ ASCII в восьмиричной системе\r\n\t\\xhh\t- Символ ASCII в шестнадцатеричной системе\r\n\t\\xhhhh\t- Символ юникода в шестнадцатеричной системе.";
            }
        }
        
        internal static string ConnectError {
            get {
                return "Ошибка при попытке подключения COM-порта";
            }
        }

        internal static string DisconnectError {
            get {
                return "Ошибка при попытке отключения COM-порта";
            }
        }
        
        internal static string ReceiveError {
            get {
                return "Ошибка приёма данных из COM-порта";
            }
        }

        internal static string SendError {
            get {
                return "Ошибка передачи данных в COM-порт";
            }
        }

        internal static string PortNotInitializedCause
        {
            get
            {
                return "Порт не инициализирован";
            }
        }

        internal static string BufferNotInitializedCause
        {
            get
            {
                return "Буфер не инициализирован";
            }
        }

        internal static string UnauthorizedCause
        {
            get
            {
                return "Нет доступа.\r\nВозможно, порт используется другой программой";
            }
        }

        internal static string PortLockedCause
        {
            get
            {
                return "Порт используется эксклюзивно";
            }
        }

        internal static string HardwareNotFound
        {
            get
            {
                return "Аппаратура АПР-М1 не подключена";
            }
        }
    }
}
