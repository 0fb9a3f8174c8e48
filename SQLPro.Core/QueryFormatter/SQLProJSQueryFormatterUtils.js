/*
 * Splits SQL text into tokens for the query formatter. Each token is { type, value }, where type
 * is one of: whitespace, comment (a line comment keeps its line break out), string (quoted text or
 * a quoted name), number, word, or symbol. Joining the values gives back the input.
 */
var SQLProFormatterUtils = {
    isWordStart: function (c) {
        return /[A-Za-z_\u00C0-\uFFFF@#$]/.test(c);
    },

    isWordPart: function (c) {
        return /[A-Za-z0-9_\u00C0-\uFFFF@#$]/.test(c);
    },

    isOperatorPart: function (c) {
        return /[-+*\/<>=~!@#%^&|?:]/.test(c);
    },

    isDigit: function (c) {
        return c >= '0' && c <= '9';
    },

    // Reads from start up to and with the closing quote; a doubled closing quote stays inside.
    readQuoted: function (input, start, closing) {
        var i = start + 1;
        while (i < input.length) {
            if (input.charAt(i) === closing) {
                if (closing !== ']' && input.charAt(i + 1) === closing) {
                    i += 2;
                    continue;
                }
                return i + 1;
            }
            if (input.charAt(i) === '\\' && closing === "'") {
                i += 2;
                continue;
            }
            i++;
        }
        return input.length;
    },

    tokenize: function (input) {
        var tokens = [];
        var i = 0;
        var length = input.length;

        while (i < length) {
            var c = input.charAt(i);
            var next = input.charAt(i + 1);
            var end = i + 1;
            var type;

            if (/\s/.test(c)) {
                while (end < length && /\s/.test(input.charAt(end))) end++;
                type = 'whitespace';
            } else if (c === '-' && next === '-') {
                while (end < length && input.charAt(end) !== '\n' && input.charAt(end) !== '\r') end++;
                type = 'comment';
            } else if (c === '/' && next === '*') {
                end = input.indexOf('*/', i + 2);
                end = (end === -1) ? length : end + 2;
                type = 'comment';
            } else if (c === "'" || c === '"' || c === '`') {
                end = this.readQuoted(input, i, c);
                type = 'string';
            } else if (c === '[') {
                end = this.readQuoted(input, i, ']');
                type = 'string';
            } else if (c === '$' && /^\$[A-Za-z_0-9]*\$/.test(input.substring(i))) {
                // A dollar-quoted body runs to the same tag again.
                var tag = /^\$[A-Za-z_0-9]*\$/.exec(input.substring(i))[0];
                end = input.indexOf(tag, i + tag.length);
                end = (end === -1) ? length : end + tag.length;
                type = 'string';
            } else if (this.isDigit(c) || (c === '.' && this.isDigit(next))) {
                // An exponent keeps its sign (1e-5, 2E+3).
                while (end < length && (/[0-9A-Za-z_.]/.test(input.charAt(end)) || /^[0-9.]+[eE][-+][0-9]$/.test(input.substring(i, end + 2)))) end++;
                type = 'number';
            } else if (/^(?:[NnEeBbXx]|[Uu]&)'/.test(input.substr(i, 3))) {
                // A string prefix (N'', E'', B'', X'', U&'') stays with its string.
                end = this.readQuoted(input, input.indexOf("'", i), "'");
                type = 'string';
            } else if (this.isWordStart(c) && (!/[@#$]/.test(c) || this.isWordPart(next))) {
                while (end < length && this.isWordPart(input.charAt(end))) end++;
                type = 'word';
            } else {
                // A run of operator characters is one symbol, up to a comment or a name (@id, #tmp) that starts within it.
                if (this.isOperatorPart(c)) {
                    while (end < length && this.isOperatorPart(input.charAt(end)) && !/^(--|\/\*)/.test(input.substr(end, 2)) && !(/[@#]/.test(input.charAt(end)) && this.isWordPart(input.charAt(end + 1)))) end++;
                }
                type = 'symbol';
            }

            tokens.push({ type: type, value: input.substring(i, end) });
            i = end;
        }

        return tokens;
    }
};
