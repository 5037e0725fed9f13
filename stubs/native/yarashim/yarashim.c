/* Shim between the YaraSharp stand-in (stubs/YaraSharp) and Debian's libyara (YARA 4.2.3): libyara
   compiles the rule text and scans the process; this file only calls it and walks its structures,
   handing the C# side flat values through the callbacks that it passes in. */
#include <yara.h>

/* What a matching rule hands back, one call each: the rule, each meta (kind META_TYPE_INTEGER,
   _STRING or _BOOLEAN; the value in text or number) and each match (the string's name, its bytes). */
#define ITEM_RULE 0
#define ITEM_MATCH 4
typedef void (*item_func)(int kind, const char *name, const char *text, int64_t number, const uint8_t *data, int length);

/* A compiler error (YARA_ERROR_LEVEL_ERROR) or warning, with the line of the rule text. */
typedef void (*message_func)(int level, int line, const char *message);

__attribute__((constructor)) static void initialize(void)
{
    yr_initialize();
}

YR_COMPILER *yarashim_compiler_create(void)
{
    YR_COMPILER *compiler = NULL;
    yr_compiler_create(&compiler);
    return compiler;
}

void yarashim_compiler_destroy(YR_COMPILER *compiler)
{
    yr_compiler_destroy(compiler);
}

int yarashim_define_integer(YR_COMPILER *compiler, const char *name, int64_t value)
{
    return yr_compiler_define_integer_variable(compiler, name, value);
}

int yarashim_define_float(YR_COMPILER *compiler, const char *name, double value)
{
    return yr_compiler_define_float_variable(compiler, name, value);
}

int yarashim_define_boolean(YR_COMPILER *compiler, const char *name, int value)
{
    return yr_compiler_define_boolean_variable(compiler, name, value);
}

int yarashim_define_string(YR_COMPILER *compiler, const char *name, const char *value)
{
    return yr_compiler_define_string_variable(compiler, name, value);
}

static void on_message(int level, const char *file, int line, const YR_RULE *rule, const char *message, void *user)
{
    (*(message_func *)user)(level, line, message);
}

/* The number of errors in the rule text; each error and warning goes to report first. */
int yarashim_compiler_add(YR_COMPILER *compiler, const char *rules, message_func report)
{
    yr_compiler_set_callback(compiler, on_message, &report);
    return yr_compiler_add_string(compiler, rules, NULL);
}

/* NULL when the compiler holds errors. */
YR_RULES *yarashim_compiler_get_rules(YR_COMPILER *compiler)
{
    YR_RULES *rules = NULL;
    yr_compiler_get_rules(compiler, &rules);
    return rules;
}

void yarashim_rules_destroy(YR_RULES *rules)
{
    yr_rules_destroy(rules);
}

static int on_scan(YR_SCAN_CONTEXT *context, int message, void *data, void *user)
{
    item_func item = *(item_func *)user;
    YR_RULE *rule = data;
    YR_META *meta;
    YR_STRING *string;
    YR_MATCH *match;
    if (message != CALLBACK_MSG_RULE_MATCHING)
        return CALLBACK_CONTINUE;
    item(ITEM_RULE, rule->identifier, NULL, 0, NULL, 0);
    yr_rule_metas_foreach(rule, meta)
        item(meta->type, meta->identifier, meta->string, meta->integer, NULL, 0);
    yr_rule_strings_foreach(rule, string)
        yr_string_matches_foreach(context, string, match)
            item(ITEM_MATCH, string->identifier, NULL, 0, match->data, match->data_length);
    return CALLBACK_CONTINUE;
}

/* libyara's error code: ERROR_SUCCESS, ERROR_SCAN_TIMEOUT after timeout seconds (0: none), or another
   when the process cannot be read. */
int yarashim_scan_proc(YR_RULES *rules, int pid, int timeout, item_func item)
{
    return yr_rules_scan_proc(rules, pid, 0, on_scan, &item, timeout);
}
